using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

namespace CYVITIX.Service.Base.Extensions.Logging;

/// <summary>
/// Exposes IHttpContextAccessor to the static RequestContextEnricher used by Serilog. The accessor
/// lets the enricher reach the current request's IRequestData from Serilog's static enricher context.
///
/// Call once in Program.cs before the app starts handling requests:
///
///     app.UseRequestLogContext();
/// </summary>
public static class RequestLogContextApplicationBuilderExtensions
{
    public static IApplicationBuilder UseRequestLogContext(this IApplicationBuilder app)
    {
        // Throws if IHttpContextAccessor isn't registered. Calling this again replaces the
        // accessor, since the enricher holds a single static reference.
        var accessor = app.ApplicationServices.GetRequiredService<IHttpContextAccessor>();
        RequestContextEnricher.Configure(accessor);
        return app;
    }
}

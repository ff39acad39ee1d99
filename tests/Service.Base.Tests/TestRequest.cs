using System.Security.Claims;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using CYVITIX.Service.Base.Services.Context;

namespace CYVITIX.Service.Base.Tests;

/// <summary>
/// A request as a host sees it: RequestData registered the documented way, resolved from the
/// request's own services, and the context made current through the accessor.
/// </summary>
internal static class TestRequest
{
    public static ServiceCollection Services()
    {
        var services = new ServiceCollection();
        services.AddLogging();
        services.AddHttpContextAccessor();
        services.AddScoped<IRequestData, RequestData>();
        return services;
    }

    public static HttpContext Start(IServiceProvider provider, IDictionary<string, string> headers, params (string Type, string Value)[] claims)
    {
        var context = new DefaultHttpContext
        {
            RequestServices = provider.CreateScope().ServiceProvider,
            User = new ClaimsPrincipal(new ClaimsIdentity(claims.Select(c => new Claim(c.Type, c.Value)), "test"))
        };
        foreach (var (name, value) in headers)
            context.Request.Headers[name] = value;

        provider.GetRequiredService<IHttpContextAccessor>().HttpContext = context;
        return context;
    }
}

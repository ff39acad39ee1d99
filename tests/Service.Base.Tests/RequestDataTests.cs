/*
 * Tests how the per-request context, taken from headers and claims, reaches outgoing gRPC metadata
 * and Serilog events. Both tests get their services from TestRequest and make a request current
 * with TestRequest.Start. Start opens a new scope and sets the accessor, so a later Start replaces
 * the current request. CollectingSink keeps emitted events in order, so the tests can index them.
 */
using System.IO;
using Grpc.Core;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Serilog;
using Serilog.Core;
using Serilog.Events;
using CYVITIX.Service.Base.Extensions.Logging;
using CYVITIX.Service.Base.Grpc;

namespace CYVITIX.Service.Base.Tests;

public class RequestDataTests
{
    /// <summary>
    /// Header values shared by both tests. X-Client-Id is "web" here so the forwarding test can
    /// show a claim value taking its place.
    /// </summary>
    private static readonly Dictionary<string, string> Headers = new()
    {
        ["X-Tenant-Code"] = "acme", ["X-Login-UserId"] = "user-1", ["X-Client-Id"] = "web", ["X-Correlation-Token"] = "corr-1"
    };

    [Fact]
    public void Forward_copies_the_request_context_into_outgoing_metadata()
    {
        var services = TestRequest.Services();
        services.AddSingleton<IGrpcOutboundContextForwarder, GrpcOutboundContextForwarder>();
        var provider = services.BuildServiceProvider();
        var forwarder = provider.GetRequiredService<IGrpcOutboundContextForwarder>();

        // The client_id claim "web.portal" differs from the "web" header and is the value expected
        // in metadata. The tenant and user claims agree with their headers.
        TestRequest.Start(provider, Headers, ("tenantCode", "acme"), ("uamUserId", "user-1"), ("client_id", "web.portal"));
        // A correlation token the caller already set is expected to survive. gRPC lower-cases
        // metadata keys, so Assert.Single checks the lowercase key to prove no second entry was
        // added.
        var metadata = new Metadata { { "X-Correlation-Token", "caller-set" } };
        forwarder.Forward(metadata);

        Assert.Equal("acme", metadata.GetValue("X-Tenant-Code"));
        Assert.Equal("user-1", metadata.GetValue("X-Login-UserId"));
        Assert.Equal("web.portal", metadata.GetValue("X-Client-Id"));
        Assert.Equal("caller-set", metadata.GetValue("X-Correlation-Token"));
        Assert.Single(metadata, entry => entry.Key == "x-correlation-token");

        // Same forwarder instance with a new current request: a tenantCode claim of "other"
        // against an "acme" header makes Forward throw InvalidDataException.
        TestRequest.Start(provider, Headers, ("tenantCode", "other"), ("uamUserId", "user-1"));
        Assert.Throws<InvalidDataException>(() => forwarder.Forward(new Metadata()));
    }

    [Fact]
    public void RequestContextEnricher_adds_the_request_context_inside_a_request_only()
    {
        var provider = TestRequest.Services().BuildServiceProvider();
        new ApplicationBuilder(provider).UseRequestLogContext();
        var sink = new CollectingSink();
        using var logger = new LoggerConfiguration().Enrich.With(new RequestContextEnricher()).WriteTo.Sink(sink).CreateLogger();

        // Cleared so the first event is logged with no current request, and it must carry no
        // properties at all.
        provider.GetRequiredService<IHttpContextAccessor>().HttpContext = null;
        logger.Information("outside");
        TestRequest.Start(provider, Headers);
        logger.Information("inside");

        Assert.Empty(sink.Events[0].Properties);
        var inside = sink.Events[1].Properties;
        Assert.Equal("\"acme\"", inside["TenantCode"].ToString());
        Assert.Equal("\"user-1\"", inside["LoginUserId"].ToString());
        Assert.Equal("\"corr-1\"", inside["CorrelationId"].ToString());
        // The combined property lists each pair as Name=value followed by a space, including a
        // trailing space after the last pair.
        Assert.Equal("\"ClientId=web TenantCode=acme LoginUserId=user-1 CorrelationId=corr-1 \"", inside["RequestContext"].ToString());
    }
}

internal sealed class CollectingSink : ILogEventSink
{
    public List<LogEvent> Events { get; } = [];

    public void Emit(LogEvent logEvent)
    {
        lock (Events)
            Events.Add(logEvent);
    }
}

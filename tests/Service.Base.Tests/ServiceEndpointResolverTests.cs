/*
 * Tests endpoint resolution for named services. Overrides under ServiceDiscovery:Overrides are
 * matched first, and other names fall back to URLs built from the name. One resolver is built for
 * the whole class from in-memory configuration.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using CYVITIX.Service.Base.Extensions;
using CYVITIX.Service.Base.Services.Discovery;

namespace CYVITIX.Service.Base.Tests;

public class ServiceEndpointResolverTests
{
    /// <summary>
    /// The Telephony URL is padded with spaces to show trimming. Orders has only an HttpUrl, and
    /// its case shows that such an entry is not used.
    /// </summary>
    private static readonly IServiceEndpointResolver Resolver = new ServiceCollection()
        .AddServiceEndpointDiscovery(new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["ServiceDiscovery:Overrides:Telephony:GrpcUrl"] = " https://localhost:5308 ",
            ["ServiceDiscovery:Overrides:CYVITIX.Billing:GrpcUrl"] = "https://localhost:5400",
            ["ServiceDiscovery:Overrides:CYVITIX.Billing:HttpUrl"] = "http://localhost:5401",
            ["ServiceDiscovery:Overrides:Orders:HttpUrl"] = "http://localhost:5500"
        }).Build())
        .BuildServiceProvider().GetRequiredService<IServiceEndpointResolver>();

    /// <summary>
    /// Pattern cases take the part after the first dot, lower-cased, and keep a trailing dot, as in
    /// "calls.". Override lookup ignores case, and an override with only a GrpcUrl supplies both
    /// URLs.
    /// </summary>
    [Theory]
    [InlineData("Api", "https://rp-api-grpc", "http://rp-api")]
    [InlineData("space.API", "https://rp-api-grpc", "http://rp-api")]
    [InlineData("CYVITIX.Calls.", "https://rp-calls.-grpc", "http://rp-calls.")]
    [InlineData("telephony", "https://localhost:5308", "https://localhost:5308")]
    [InlineData("CYVITIX.Billing", "https://localhost:5400", "http://localhost:5401")]
    [InlineData("Orders", "https://rp-orders-grpc", "http://rp-orders")]
    public void TryResolve_uses_overrides_then_patterns(string name, string grpcUrl, string httpUrl)
    {
        Assert.True(Resolver.TryResolve(name, out var endpoint));
        Assert.Equal((name, grpcUrl, httpUrl), (endpoint!.ServiceName, endpoint.GrpcUrl, endpoint.HttpUrl));
    }

    [Fact]
    public void TryResolve_refuses_a_blank_name()
    {
        Assert.False(Resolver.TryResolve(" ", out var endpoint));
        Assert.Null(endpoint);
    }
}

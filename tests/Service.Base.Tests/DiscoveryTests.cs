/*
 * Exercises service discovery and service-to-service calls. Hosts register with a gateway, and a
 * listening client sees an endpoint's channel appear and then vanish through a Redis channel; this
 * test needs the Redis server named in HealthProbeTests. Other tests check that update fan-out
 * survives a listener removing itself, and that a cancelled waiter leaves a caller that is still
 * resolving unharmed. Outbound gRPC calls must carry the incoming tenant, user and correlation
 * headers plus a configured bearer token. Service JWT authentication must check key, issuer and
 * audience.
 */
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Grpc.Net.Client;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;
using ProtoBuf.Grpc.Server;
using StackExchange.Redis;
using SpaceGate;
using CYVITIX.Service.Base.Exceptions;
using CYVITIX.Service.Base.Extensions;
using CYVITIX.Service.Base.Grpc;
using CYVITIX.Service.Base.Models.Discovery;
using CYVITIX.Service.Base.Models.Request;
using CYVITIX.Service.Base.Models.Responses;
using CYVITIX.Service.Base.Services.Context;
using CYVITIX.Service.Base.Services.Discovery;
using CYVITIX.Service.Base.Services.Discovery.Authentication;
using CYVITIX.Service.Base.Services.HealthCheck;

namespace CYVITIX.Service.Base.Tests;

public class DiscoveryTests
{
    /// <summary>
    /// Exposes the base class's protected lookups. The service name is a constructor argument, so
    /// one class can target "orders" in one test and "CYVITIX.Health" in another.
    /// </summary>
    private sealed class HealthClient(IServiceProvider services, IConfiguration configuration, string serviceName)
        : DiscoverableService<IHealthCheckService>(services, configuration)
    {
        public override string ServiceName => serviceName;

        /// <summary>
        /// Turns a null lookup result into ServiceNotAvailableException, so callers of this
        /// overload never get null.
        /// </summary>
        public override async Task<IHealthCheckService> GetServiceAsync(CancellationToken cancellationToken = default) =>
            await GetServiceAsync(ServiceName, cancellationToken) ?? throw new ServiceNotAvailableException(ServiceName);

        /// <summary>
        /// Returns null while no endpoint is known; the tests poll this to observe the discovery
        /// state.
        /// </summary>
        public Task<GrpcChannel?> ChannelAsync(CancellationToken cancellationToken = default) => GetChannelAsync(ServiceName, cancellationToken);
    }

    /// <summary>Holds the caller inside resolution until the test lets it go on.</summary>
    private sealed class BlockingResolver : IServiceEndpointResolver
    {
        /// <summary>
        /// Both semaphores start at zero. Entered tells the test that a resolution has begun, and
        /// Proceed holds that resolution until the test releases it.
        /// </summary>
        public readonly SemaphoreSlim Entered = new(0), Proceed = new(0);

        public bool TryResolve(string serviceName, out ResolvedServiceEndpoint? endpoint)
        {
            Entered.Release();
            // Blocks the calling thread synchronously, because TryResolve is not async. This is
            // why the test starts the resolving call with Task.Run.
            Proceed.Wait();
            endpoint = new ResolvedServiceEndpoint(serviceName, "https://127.0.0.1:5999", "https://127.0.0.1:5998");
            return true;
        }
    }

    /// <summary>The handler answers with what its own IRequestData holds.</summary>
    private sealed class EchoHealthService(IRequestData requestData) : IHealthCheckService
    {
        /// <summary>
        /// Joins tenant, user, correlation token and the incoming Authorization header with "|", so
        /// one string comparison checks all four values that reached the server.
        /// </summary>
        public Task<HealthCheckResponse> HealthCheckAsync(HealthCheckRequest request, ProtoBuf.Grpc.CallContext context = default) =>
            Task.FromResult(new HealthCheckResponse
            {
                Data = new() { Info = $"{requestData.TenantCode}|{requestData.LoginUserId}|{requestData.CorrelationToken}|{requestData.GetHeaderValue("Authorization")}" }
            });
    }

    /// <summary>
    /// Starts an in-memory host whose ServiceContract carries the given name and gateway. The host
    /// registers with the gateway before it starts, and configure can add services before the
    /// build.
    /// </summary>
    private static async Task<IHost> StartServiceAsync(string gatewayUrl, string name, Action<IServiceCollection>? configure = null)
    {
        var host = new HostBuilder()
            .ConfigureWebHost(web => web.UseTestServer().Configure(_ => { }).ConfigureServices(services =>
            {
                services.Configure<ServiceContract>(contract =>
                {
                    contract.ServiceName = name;
                    // Every started service advertises this same URL; the first discovery test
                    // compares the channel target against it.
                    contract.ServiceUrl = "https://127.0.0.1:5999";
                    contract.SecurityKey = "key-" + name;
                    contract.GatewayUrl = gatewayUrl;
                });
                services.AddSingleton<IDynamicReconfigureService, DynamicReconfigureService>();
                services.AddSingleton<IServiceProvider<ServiceContract>, ServiceProvider<ServiceContract>>();
                configure?.Invoke(services);
            }))
            .Build();
        // unregisterOnExit: true is what the first test relies on when it stops the "orders" host
        // and waits for its channel to disappear.
        host.Services.GetRequiredService<IServiceProvider<ServiceContract>>().Register(unregisterOnExit: true);
        await host.StartAsync();
        return host;
    }

    /// <summary>
    /// Polls up to 100 times at 100 ms intervals, about 10 seconds in all. It then asserts once
    /// more, so a timeout fails the test instead of hanging.
    /// </summary>
    private static async Task WaitForAsync(Func<Task<bool>> condition)
    {
        for (var tries = 0; tries < 100 && !await condition(); tries++)
            await Task.Delay(100);
        Assert.True(await condition());
    }

    [Fact]
    public async Task Registration_with_the_gateway_reaches_listeners_of_that_service()
    {
        // Port 0 lets the system pick a free port; the real URL is read back from Urls after
        // StartAsync.
        await using var gateway = await Gateway.GatewayApp.BuildAsync(
            ["--urls=http://127.0.0.1:0", $"--Redis:ConnectionString={HealthProbeTests.Redis}", "--Redis:PoolSize=1"]);
        await gateway.StartAsync();
        var gatewayUrl = gateway.Urls.Single();
        await using var redis = await ConnectionMultiplexer.ConnectAsync(HealthProbeTests.Redis);
        var channel = DiscoveryChannelBuilder.GetDiscoveryChannel();
        // Takes the baseline subscriber count before the client starts. The wait below then
        // detects the client's own subscription rather than subscribers already on a shared Redis
        // server.
        var subscribers = await redis.GetServers()[0].SubscriptionSubscriberCountAsync(channel);

        // The "client" service listens for "orders", and its empty configuration means no override
        // can supply an endpoint.
        using var client = await StartServiceAsync(gatewayUrl, "client", services =>
            services.AddSingleton(provider => new HealthClient(provider, new ConfigurationBuilder().Build(), "orders")));
        var listener = client.Services.GetRequiredService<HealthClient>();
        await WaitForAsync(async () => await redis.GetServers()[0].SubscriptionSubscriberCountAsync(channel) > subscribers);
        // No channel exists before "orders" registers.
        Assert.Null(await listener.ChannelAsync());

        using var orders = await StartServiceAsync(gatewayUrl, "orders");
        // Polls because the registration reaches the listener asynchronously, through the gateway
        // and Redis.
        await WaitForAsync(async () => (await listener.ChannelAsync())?.Target == "127.0.0.1:5999");

        await orders.StopAsync();
        await WaitForAsync(async () => await listener.ChannelAsync() is null);
    }

    /// <summary>Counts its updates and unregisters itself on each.</summary>
    private sealed class LeavingListener(DynamicReconfigureService reconfigure) : IServiceUpdateListener
    {
        /// <summary>
        /// A public field, read only after the awaited update has finished.
        /// </summary>
        public int Updates;

        public string ServiceName => "orders";

        public Task ServiceUpdateAsync(ServiceUpdate serviceUpdate)
        {
            Updates++;
            // Unregisters from inside the callback, that is, while the service is still delivering
            // this update to its listeners.
            reconfigure.UnRegisterServiceUpdateListeners(this);
            return Task.CompletedTask;
        }
    }

    [Fact]
    public async Task A_listener_that_leaves_during_an_update_does_not_cost_the_others_theirs()
    {
        using var reconfigure = new DynamicReconfigureService(NullLogger<DynamicReconfigureService>.Instance);
        var first = new LeavingListener(reconfigure);
        var second = new LeavingListener(reconfigure);
        reconfigure.RegisterServiceUpdateListeners(first);
        reconfigure.RegisterServiceUpdateListeners(second);

        // Each listener gets exactly one update: the second is not skipped when the first removes
        // itself, and neither is called twice.
        await reconfigure.ServiceUpdateAsync(new ServiceUpdate { ServiceName = "orders" });
        Assert.Equal((1, 1), (first.Updates, second.Updates));
    }

    [Fact]
    public async Task A_cancelled_wait_for_a_channel_leaves_the_caller_that_resolves_it_alone()
    {
        var resolver = new BlockingResolver();
        // Only the blocking resolver is registered, and the configuration is empty, so resolution
        // must go through it.
        using var services = new ServiceCollection().AddLogging().AddSingleton<IServiceEndpointResolver>(resolver).BuildServiceProvider();
        using var client = new HealthClient(services, new ConfigurationBuilder().Build(), "orders");
        // Runs on the thread pool because TryResolve blocks the thread it is called on.
        var resolving = Task.Run(() => client.ChannelAsync());
        // Waits until the first caller is inside resolution before issuing the second call.
        await resolver.Entered.WaitAsync();

        // An already-cancelled token, passed while the first call is still held inside the
        // resolver.
        var cancelled = client.ChannelAsync(new CancellationToken(true));
        resolver.Proceed.Release();
        // The first caller still gets its channel after the second caller's cancellation, and the
        // cancelled call ends in an OperationCanceledException or a subclass of it.
        Assert.Equal("127.0.0.1:5999", (await resolving)?.Target);
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => cancelled);
    }

    [Fact]
    public async Task A_discovered_grpc_call_carries_the_request_context_and_token()
    {
        // A self-signed loopback certificate lets the server speak gRPC over HTTPS.
        using var certificate = CreateCertificate();
        var serverBuilder = WebApplication.CreateBuilder();
        serverBuilder.WebHost.ConfigureKestrel(kestrel => kestrel.Listen(IPAddress.Loopback, 0, listen =>
        {
            // gRPC runs over HTTP/2, so the endpoint accepts only that protocol.
            listen.Protocols = HttpProtocols.Http2;
            listen.UseHttps(certificate);
        }));
        serverBuilder.Services.AddHttpContextAccessor();
        serverBuilder.Services.AddScoped<IRequestData, RequestData>();
        serverBuilder.Services.AddSingleton<IGrpcIncomingContextApplier, GrpcIncomingContextApplier>();
        // Applies incoming gRPC metadata to the scoped IRequestData that EchoHealthService reads.
        serverBuilder.Services.AddCyvitixIncomingGrpcContext();
        serverBuilder.Services.AddCodeFirstGrpc();
        await using var server = serverBuilder.Build();
        server.MapGrpcService<EchoHealthService>();
        await server.StartAsync();

        // The override for "CYVITIX.Health" points discovery straight at the local server without
        // a gateway. "token-1" is the outbound token the server must see as "Bearer token-1".
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["ServiceDiscovery:Overrides:CYVITIX.Health:GrpcUrl"] = server.Urls.Single(),
            ["SpaceGate:OutboundGrpcToken"] = "token-1"
        }).Build();
        // The gRPC call is made inside the /call HTTP request, so the outbound forwarder has that
        // request's context to copy.
        using var client = new HostBuilder()
            .ConfigureWebHost(web => web.UseTestServer().UseEnvironment(Environments.Development)
                .ConfigureServices(services =>
                {
                    services.AddRouting();
                    services.AddHttpContextAccessor();
                    services.AddScoped<IRequestData, RequestData>();
                    services.AddSingleton<IGrpcOutboundContextForwarder, GrpcOutboundContextForwarder>();
                    services.AddServiceEndpointDiscovery(configuration);
                    services.AddSpaceGateOutboundGrpcAuthentication(configuration);
                    services.AddSingleton(provider => new HealthClient(provider, configuration, "CYVITIX.Health"));
                })
                .Configure(app => app.UseRouting().UseEndpoints(endpoints => endpoints.MapGet("/call", async (HealthClient health) =>
                    (await (await health.GetServiceAsync()).HealthCheckAsync(new HealthCheckRequest())).Data!.Info))))
            .Build();
        await client.StartAsync();

        var request = new HttpRequestMessage(HttpMethod.Get, "/call");
        // These three headers fill the client-side IRequestData that the forwarder passes on.
        request.Headers.Add("X-Tenant-Code", "acme");
        request.Headers.Add("X-Login-UserId", "user-1");
        request.Headers.Add("X-Correlation-Token", "corr-1");
        var response = await client.GetTestClient().SendAsync(request);

        // The expected order follows EchoHealthService's format: tenant, user, correlation token,
        // then Authorization.
        Assert.Equal("acme|user-1|corr-1|Bearer token-1", await response.Content.ReadAsStringAsync());
    }

    private static X509Certificate2 CreateCertificate()
    {
        using var key = RSA.Create(2048);
        var request = new CertificateRequest("CN=127.0.0.1", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        var names = new SubjectAlternativeNameBuilder();
        names.AddIpAddress(IPAddress.Loopback);
        request.CertificateExtensions.Add(names.Build());
        // Valid from a day ago to a day ahead, so small clock differences cannot make it not yet
        // valid.
        using var certificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1));
        // Round-trips through PFX so that the returned certificate owns its private key apart from
        // the key and certificate objects disposed here.
        return X509CertificateLoader.LoadPkcs12(certificate.Export(X509ContentType.Pfx), null);
    }

    [Fact]
    public async Task ConfigureAuthentication_accepts_only_tokens_for_this_service()
    {
        // The key is 34 bytes. HMAC-SHA256 keys in Microsoft.IdentityModel must be at least 256
        // bits, that is 32 bytes.
        var contract = new ServiceContract { ServiceName = "CYVITIX.Orders", SecurityKey = "a-shared-key-of-at-least-32-bytes!" };
        using var host = new HostBuilder()
            .ConfigureWebHost(web => web.UseTestServer()
                .ConfigureServices(services => services.AddRouting().ConfigureAuthentication(contract))
                .Configure(app => app.UseRouting().UseAuthentication().UseAuthorization()
                    .UseEndpoints(endpoints => endpoints.MapGet("/secure", [Authorize] () => "ok"))))
            .Build();
        await host.StartAsync();
        var client = host.GetTestClient();

        // Signs an HS256 token valid for ten minutes; only the key, issuer and audience vary
        // between calls.
        async Task<HttpStatusCode> CallAsync(string key, string issuer, string audience)
        {
            var token = new JsonWebTokenHandler().CreateToken(new SecurityTokenDescriptor
            {
                Issuer = issuer,
                Audience = audience,
                Expires = DateTime.UtcNow.AddMinutes(10),
                SigningCredentials = new(new SymmetricSecurityKey(Encoding.UTF8.GetBytes(key)), SecurityAlgorithms.HmacSha256)
            });
            var request = new HttpRequestMessage(HttpMethod.Get, "/secure");
            request.Headers.Authorization = new("Bearer", token);
            return (await client.SendAsync(request)).StatusCode;
        }

        // A token succeeds only when it is signed with SecurityKey, issued by ServiceName and
        // addressed to ServiceAuthentication.Audience. Each later call changes exactly one of the
        // three and must get 401.
        Assert.Equal(HttpStatusCode.OK, await CallAsync(contract.SecurityKey, contract.ServiceName, ServiceAuthentication.Audience));
        Assert.Equal(HttpStatusCode.Unauthorized, await CallAsync("another-shared-key-of-32-bytes-or-more", contract.ServiceName, ServiceAuthentication.Audience));
        Assert.Equal(HttpStatusCode.Unauthorized, await CallAsync(contract.SecurityKey, "CYVITIX.Other", ServiceAuthentication.Audience));
        Assert.Equal(HttpStatusCode.Unauthorized, await CallAsync(contract.SecurityKey, contract.ServiceName, "Other.Audience"));
    }
}

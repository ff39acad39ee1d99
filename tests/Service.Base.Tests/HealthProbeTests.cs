/*
 * Checks the probe endpoints that RegisterHealthCheckProbes maps on an in-memory server: liveness,
 * startup, healthinfo, ping and readiness. It also checks the lifetime status recorded after stop.
 * Readiness is tested against real PostgreSQL and Redis servers, whose connection strings come
 * from TEST_POSTGRESQL and TEST_REDIS or fall back to local defaults. DiscoveryTests also uses the
 * Redis string.
 */
using System.Net;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using CYVITIX.Service.Base.Extensions.HealthChecks;

namespace CYVITIX.Service.Base.Tests;

public class HealthProbeTests
{
    /// <summary>
    /// Falls back to a local server with default credentials when the environment variable is
    /// unset.
    /// </summary>
    public static readonly string PostgreSql = Environment.GetEnvironmentVariable("TEST_POSTGRESQL")
        ?? "Host=127.0.0.1;Port=5432;Username=postgres;Password=postgres;Database=postgres";

    public static readonly string Redis = Environment.GetEnvironmentVariable("TEST_REDIS") ?? "127.0.0.1:6379";

    /// <summary>
    /// Each test builds its own host with only the health registrations it passes in.
    /// </summary>
    private static async Task<IHost> StartAsync(Action<IServiceCollection> configure)
    {
        var host = new HostBuilder()
            .ConfigureWebHost(web => web
                .UseTestServer()
                .ConfigureServices(configure)
                .Configure(app => app.RegisterHealthCheckProbes()))
            .Build();
        await host.StartAsync();
        return host;
    }

    [Fact]
    public async Task Liveness_startup_healthinfo_and_ping_answer_on_a_started_host()
    {
        using var host = await StartAsync(services =>
        {
            services.AddSelfCheck();
            services.AddStartupHealthChecks();
        });
        var client = host.GetTestClient();

        Assert.Equal("Healthy", await client.GetStringAsync("/liveness"));
        Assert.Equal("Healthy", await client.GetStringAsync("/startup"));

        using var info = JsonDocument.Parse(await client.GetStringAsync("/healthinfo"));
        Assert.Equal(2, info.RootElement.GetProperty("Status").GetInt32());
        Assert.Matches(@"^\d+\.\d+\.\d+\.\d+$", info.RootElement.GetProperty("Info").GetString());

        var ping = await client.GetAsync("/api/healthcheck/ping");
        Assert.Equal("pong", await ping.Content.ReadAsStringAsync());
        // The ping endpoint answers with a wildcard CORS origin header.
        Assert.Equal("*", ping.Headers.GetValues("Access-Control-Allow-Origin").Single());

        // After StopAsync, the lifetime events hosted service must report its state as Stopped.
        await host.StopAsync();
        var status = host.Services.GetRequiredService<HostApplicationLifetimeEventsHostedService>().ServiceStatus;
        Assert.Equal(ServiceState.Stopped, status.State);
    }

    [Fact]
    public async Task Readiness_checks_the_real_servers()
    {
        using var ready = await StartAsync(services =>
        {
            services.AddPostgreSqlHealthChecks(PostgreSql, "Main");
            services.AddRedisHealthChecks(Redis);
        });
        Assert.Equal("Healthy", await ready.GetTestClient().GetStringAsync("/readiness"));

        using var broken = await StartAsync(services =>
        {
            // Port 1 with Timeout=2 makes the PostgreSQL check fail within seconds. Redis stays
            // healthy, so a single failing check is enough for readiness to answer 503 with
            // "Unhealthy".
            services.AddPostgreSqlHealthChecks("Host=127.0.0.1;Port=1;Username=postgres;Password=postgres;Timeout=2", "Main");
            services.AddRedisHealthChecks(Redis);
        });
        var response = await broken.GetTestClient().GetAsync("/readiness");
        Assert.Equal(HttpStatusCode.ServiceUnavailable, response.StatusCode);
        Assert.Equal("Unhealthy", await response.Content.ReadAsStringAsync());
    }
}

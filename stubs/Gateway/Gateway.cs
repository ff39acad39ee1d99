// Stand-in for the API gateway, which can't be had here: only its service discovery endpoints.
// POST api/ServiceDiscovery keeps the posted contract, answers with the Redis settings of this
// program's configuration ("Redis" section) and publishes a ServiceUpdate on the discovery channel;
// DELETE api/ServiceDiscovery/{name}?securityKey= removes a registration whose key matches and
// publishes an update without a contract.
using System.Collections.Concurrent;
using StackExchange.Redis;
using StackExchange.Redis.Extensions.System.Text.Json;
using CYVITIX.Service.Base.Models.Discovery;
using CYVITIX.Service.Base.Models.Responses;
using CYVITIX.Service.Base.Services.Discovery;

namespace Gateway;

public sealed record RedisSettings(string ConnectionString, int Database, int PoolSize);

public static class GatewayApp
{
    public static async Task<WebApplication> BuildAsync(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        var redis = builder.Configuration.GetSection("Redis").Get<RedisSettings>()
            ?? throw new InvalidOperationException("The Redis section is missing.");
        var connection = await ConnectionMultiplexer.ConnectAsync(redis.ConnectionString);
        var app = builder.Build();

        var registrations = new ConcurrentDictionary<string, ServiceContract>(StringComparer.Ordinal);
        var serializer = new SystemTextJsonSerializer();
        Task PublishAsync(ServiceUpdate update) =>
            connection.GetSubscriber().PublishAsync(DiscoveryChannelBuilder.GetDiscoveryChannel(), serializer.Serialize(update));

        app.MapPost("api/ServiceDiscovery", async (ServiceContract contract) =>
        {
            if (string.IsNullOrWhiteSpace(contract.ServiceName))
                return Results.BadRequest();

            registrations[contract.ServiceName] = contract;
            await PublishAsync(new ServiceUpdate { ServiceName = contract.ServiceName, ServiceContract = contract });
            app.Logger.LogInformation("Registered {ServiceName} at {ServiceUrl}", contract.ServiceName, contract.ServiceUrl);
            return Results.Ok(new ObjectResponse<RedisSettings>(redis));
        });

        app.MapDelete("api/ServiceDiscovery/{name}", async (string name, string? securityKey) =>
        {
            if (!registrations.TryGetValue(name, out var contract))
                return Results.NotFound();
            if (!string.Equals(contract.SecurityKey, securityKey, StringComparison.Ordinal))
                return Results.StatusCode(StatusCodes.Status403Forbidden);

            registrations.TryRemove(name, out _);
            await PublishAsync(new ServiceUpdate { ServiceName = name });
            app.Logger.LogInformation("Unregistered {ServiceName}", name);
            return Results.Ok();
        });

        app.Lifetime.ApplicationStopped.Register(connection.Dispose);
        return app;
    }
}

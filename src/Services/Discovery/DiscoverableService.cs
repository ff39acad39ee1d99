/*
 * Base class for clients that reach another service over gRPC through a code-first contract. A
 * channel comes either from a pushed update, which ServiceUpdateAsync stores in the shared field,
 * or from the endpoint resolver, which GetChannelAsync turns into a new channel when none is
 * stored. Every channel built here shares one HttpClient and attaches per-call metadata: a bearer
 * token when outbound authentication is required, plus any forwarded request context. One
 * semaphore serializes channel replacement and resolution, and Dispose unregisters from update
 * delivery before releasing the client and the stored channel.
 */
using CYVITIX.Service.Base.Models.Discovery;
using System.Security.Cryptography.X509Certificates;
using Grpc.Core;
using Grpc.Net.Client;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using ProtoBuf.Grpc.Client;
using CYVITIX.Service.Base.Grpc;
using CYVITIX.Service.Base.Services.Discovery.Authentication;

namespace CYVITIX.Service.Base.Services.Discovery;

public abstract class DiscoverableService<TService> : IDiscoverableService<TService>, IServiceUpdateListener, IDisposable where TService : class
{
    private readonly IDynamicReconfigureService? _dynamicReconfigureService;
    private readonly ILogger<DiscoverableService<TService>> _logger;
    private readonly IWebHostEnvironment? _webHostEnvironment;
    private readonly IServiceEndpointResolver? _endpointResolver;
    private readonly HttpClient _grpcHttpClient;

    /// <summary>
    /// Guards grpcChannel, and is shared by ServiceUpdateAsync and GetChannelAsync so that a
    /// replacement and a resolution never interleave.
    /// </summary>
    private readonly SemaphoreSlim _semaphore = new(1, 1);
    private readonly IOutboundGrpcTokenProvider? _outboundGrpcTokenProvider;
    private readonly IGrpcOutboundContextForwarder? _outboundContextForwarder;
    private readonly bool _requireOutboundGrpcAuthentication;

    private GrpcChannel? grpcChannel;

    public abstract string ServiceName { get; }

    public abstract Task<TService> GetServiceAsync(CancellationToken cancellationToken = default);

    protected DiscoverableService(IServiceProvider services, IConfiguration configuration)
    {
        _logger = services.GetRequiredService<ILogger<DiscoverableService<TService>>>();
        _outboundGrpcTokenProvider = services.GetService<IOutboundGrpcTokenProvider>();
        _outboundContextForwarder = services.GetService<IGrpcOutboundContextForwarder>();
        // The outbound setting falls back to the inbound one, then to true. For example, an unset
        // outbound value with inbound "false" gives false, and a value bool.TryParse cannot read,
        // such as "yes", counts as unset.
        _requireOutboundGrpcAuthentication = ReadBoolSetting(
            configuration,
            "SpaceGate:RequireOutboundGrpcAuthentication",
            ReadBoolSetting(configuration, "SpaceGate:RequireInboundGrpcAuthentication", true));
        _dynamicReconfigureService = services.GetService<IDynamicReconfigureService>();
        _webHostEnvironment = services.GetService<IWebHostEnvironment>();
        _endpointResolver = services.GetService<IServiceEndpointResolver>();
        var grpcHttpClientHandler = new HttpClientHandler
        {
            ServerCertificateCustomValidationCallback = _webHostEnvironment?.IsDevelopment() == true
                ? HttpClientHandler.DangerousAcceptAnyServerCertificateValidator
                : null
        };

        _grpcHttpClient = new HttpClient(grpcHttpClientHandler);
        // Setting ConnectionClose to false keeps connections open for reuse across calls.
        _grpcHttpClient.DefaultRequestHeaders.ConnectionClose = false;

        // Registering lets pushed updates whose service name equals ServiceName reach
        // ServiceUpdateAsync.
        if (_dynamicReconfigureService is not null)
            _dynamicReconfigureService.RegisterServiceUpdateListeners(this);
    }

    public async Task ServiceUpdateAsync(ServiceUpdate serviceUpdate)
    {
        await _semaphore.WaitAsync().ConfigureAwait(false);
        try
        {
            // The old channel is disposed before it is replaced. An update without a URL leaves
            // the field null, so the next lookup goes back to the resolver.
            if (grpcChannel is not null)
            {
                grpcChannel.Dispose();
                grpcChannel = null;
            }

            if (string.IsNullOrEmpty(serviceUpdate?.ServiceContract?.ServiceUrl))
                return;

            grpcChannel = CreateGrpcChannel(serviceUpdate.ServiceContract);
        }
        finally
        {
            _semaphore.Release();
        }
    }

    public void Dispose()
    {
        // Unregistering first stops further updates from creating a channel while resources are
        // being released.
        if (_dynamicReconfigureService is not null)
            _dynamicReconfigureService.UnRegisterServiceUpdateListeners(this);

        _semaphore.Dispose();
        // The client is disposed here because channels are built with DisposeHttpClient set to
        // false and never own it.
        _grpcHttpClient.Dispose();
        grpcChannel?.Dispose();
        GC.SuppressFinalize(this);
    }

    protected async Task<TService?> GetServiceAsync(string serviceName, CancellationToken cancellationToken)
    {
        var channel = await GetChannelAsync(serviceName, cancellationToken).ConfigureAwait(false);
        if (channel is null)
            return null;

        // Builds a protobuf-net.Grpc client proxy for TService over the channel, and returns null
        // when no channel could be obtained.
        return GrpcClientFactory.CreateGrpcService<TService>(channel);
    }

    protected async Task<GrpcChannel?> GetChannelAsync(string serviceName, CancellationToken cancellationToken)
    {
        // A channel stored by an update is returned without waiting on the semaphore.
        if (grpcChannel is not null)
        {
            return grpcChannel;
        }

        // Taken before the try, so a cancelled wait throws to the caller and releases nothing.
        await _semaphore.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            if (TryResolveEndpoint(serviceName, out var endpoint))
            {
                return CreateGrpcChannel(new ServiceContract
                {
                    ServiceName = endpoint!.ServiceName,
                    ServiceUrl = endpoint.GrpcUrl
                });
            }

            return null;
        }
        catch (Exception exception)
        {
            // Resolution errors are logged and turned into null, so callers see an absent service
            // rather than an exception.
            _logger.LogError(exception.Demystify(), $"Error while resolving service contract for {serviceName}");
            return null;
        }
        finally
        {
            _semaphore.Release();
        }
    }

    private bool TryResolveEndpoint(string serviceName, out ResolvedServiceEndpoint? endpoint)
    {
        endpoint = null;
        // Returns false when no resolver is registered or when the resolver cannot map the name.
        if (_endpointResolver?.TryResolve(serviceName, out ResolvedServiceEndpoint? resolved) == true)
        {
            endpoint = resolved;
            return true;
        }

        return false;
    }

    private static readonly SslCredentials _sslCredentials = new();

    private GrpcChannel CreateGrpcChannel(IServiceContract config)
    {
        // The interceptor runs on every call, so the token is fetched per call rather than once
        // per channel. Forwarded context is added whether or not authentication is required.
        var tokenCredentials = CallCredentials.FromInterceptor(
            (context, metadata) =>
            {
                if (_requireOutboundGrpcAuthentication)
                    metadata.Add("Authorization", $"Bearer {GetBearerToken()}");
                _outboundContextForwarder?.Forward(metadata);
                return Task.CompletedTask;
            });

        // The per-call credentials are combined with SSL channel credentials, and the shared
        // client is left open when this channel is disposed.
        var grpcChannelOptions = new GrpcChannelOptions
        {
            Credentials = ChannelCredentials.Create(_sslCredentials, tokenCredentials),
            HttpClient = _grpcHttpClient,
            DisposeHttpClient = false
        };
        return GrpcChannel.ForAddress(config.ServiceUrl, grpcChannelOptions);
    }

    private string GetBearerToken()
    {
        // With authentication required but no provider registered, the failure appears on the
        // first call rather than at construction.
        if (_outboundGrpcTokenProvider is null)
        {
            throw new InvalidOperationException(
                "IOutboundGrpcTokenProvider is not registered. Call AddSpaceGateOutboundGrpcAuthentication.");
        }

        return _outboundGrpcTokenProvider.GetBearerTokenAsync().GetAwaiter().GetResult();
    }

    private static bool ReadBoolSetting(IConfiguration configuration, string key, bool defaultValue)
        => bool.TryParse(configuration[key], out bool value) ? value : defaultValue;
}

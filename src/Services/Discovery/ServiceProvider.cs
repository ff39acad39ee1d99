/*
 * Registers the running service with an API gateway over HTTP and can unregister it at shutdown.
 * Register only attaches callbacks to the host lifetime. When the host starts, the service
 * contract is posted to the gateway, and any Redis configuration in the response is passed to the
 * dynamic reconfigure service. A failed registration either stops the application or is swallowed,
 * depending on ignoreErrors. The HttpClient is owned by each instance, uses the contract's gateway
 * URL as base address and is released in Dispose.
 */
using System.Net.Http.Json;

using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Options;

using ServiceRegister;

using CYVITIX.Service.Base.Models.Discovery;
using CYVITIX.Service.Base.Models.Responses;

namespace CYVITIX.Service.Base.Services.Discovery
{
    /// <summary>
    /// Service provider implementation, which registers the service with the Service Registry
    /// </summary>
    [SingletonService(exposeService: false)]
    public class ServiceProvider<T> : IServiceProvider<T>, IDisposable
        where T : class, IServiceContract
    {
        private readonly IDynamicReconfigureService _dynamicReconfigureService;
        private readonly IHostApplicationLifetime _applicationLifetime;
        private readonly IWebHostEnvironment _webHostEnvironment;
        private readonly HttpClient _httpClient;
        /// <summary>
        /// Besides supplying the posted contract, this instance is the lock object that guards
        /// Register.
        /// </summary>
        private readonly T _serviceContract;

        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceProvider{T}"/> class.
        /// </summary>
        public ServiceProvider(IDynamicReconfigureService dynamicReconfigureService,
            IHostApplicationLifetime applicationLifetime,
            IWebHostEnvironment webHostEnvironment,
            IOptions<T> serviceContract)
        {
            // Every later step reads the gateway URL, service name and key from this value, so a
            // missing one fails at construction.
            if (serviceContract.Value == null)
            {
                throw new ArgumentNullException(nameof(serviceContract));
            }

            _serviceContract = serviceContract.Value;
            _dynamicReconfigureService = dynamicReconfigureService;
            _applicationLifetime = applicationLifetime;
            _webHostEnvironment = webHostEnvironment;
            // new Uri throws if GatewayUrl is null or not absolute. The relative
            // "api/ServiceDiscovery" paths resolve against it, so a base path without a trailing
            // slash loses its last segment.
            _httpClient = new HttpClient(new HttpClientHandler
            {
                ServerCertificateCustomValidationCallback = _webHostEnvironment.IsDevelopment()
                ? HttpClientHandler.DangerousAcceptAnyServerCertificateValidator
                : null
            })
            {
                BaseAddress = new Uri(_serviceContract.GatewayUrl)
            };
        }

        /// <summary>
        /// Gets a value indicating whether is service is registered.
        /// </summary>
        /// <value>
        ///   <c>true</c> if registered; otherwise, <c>false</c>.
        /// </value>
        public bool Registered { get; private set; }

        /// <inheritdoc />
        public void Register(
            bool unregisterOnExit = false,
            bool ignoreErrors = false)
        {
            // This unlocked check skips the lock once registration is done. A later call with
            // different flags changes nothing.
            if (Registered)
            {
                return;
            }

            lock (_serviceContract)
            {
                // Checked again under the lock so two concurrent callers cannot both attach
                // callbacks. If the host has already started, the start callback runs at once
                // during registration.
                if (Registered)
                {
                    return;
                }

                // Attach to hosted service start and stop events
                _applicationLifetime.ApplicationStarted.Register(async () => await RegisterServiceAsync(ignoreErrors).ConfigureAwait(false));

                if (unregisterOnExit)
                {
                    // Waited for, so the host does not stop before the gateway has been told.
                    _applicationLifetime.ApplicationStopping.Register(() => UnregisterServiceAsync().GetAwaiter().GetResult());
                }

                // This is set only after the callbacks are attached, so a concurrent caller never
                // sees true before hooking is complete.
                Registered = true;
            }
        }

        /// <summary>
        /// Disposes the register.
        /// </summary>
        public void Dispose()
        {
            // Only the owned HttpClient holds resources to release.
            _httpClient.Dispose();
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Registers the service.
        /// </summary>
        private async Task RegisterServiceAsync(bool ignoreErrors)
        {
            try
            {
                // The contract is sent as JSON, and the reply is read as an ObjectResponse
                // wrapping a Redis configuration.
                using (var response = await _httpClient.PostAsJsonAsync("api/ServiceDiscovery", _serviceContract).ConfigureAwait(false))
                {
                    // A non-success status throws here and is handled like any other failure in
                    // the catch below.
                    response.EnsureSuccessStatusCode();
                    var redisConfiguration = await response.Content.ReadFromJsonAsync<ObjectResponse<StackExchange.Redis.Extensions.Core.Configuration.RedisConfiguration>>().ConfigureAwait(false);

                    // A response without data is not treated as an error; the current connection
                    // is simply kept.
                    if (redisConfiguration?.Data != null)
                    {
                        await _dynamicReconfigureService.ConfigureConnectionAsync(redisConfiguration.Data).ConfigureAwait(false);
                    }
                }
            }
            catch (Exception e)
            {
                // With ignoreErrors true, the failure is dropped and the service keeps running
                // without a gateway registration.
                if (!ignoreErrors)
                {
                    Console.WriteLine("Error Registering Service with API Gateway. Service will now exit.");
                    Console.WriteLine("Exception: " + e.Message);
                    // Stopping raises ApplicationStopping, so the unregister callback still runs
                    // when unregisterOnExit was set.
                    _applicationLifetime.StopApplication();
                }
            }

            GC.Collect();
        }

        /// <summary>
        /// Unregisters the service.
        /// </summary>
        private async Task UnregisterServiceAsync()
        {
            try
            {
                // Both values are escaped so that characters such as / or & cannot alter the path
                // or query, and null values are sent as empty strings.
                using (var response = await _httpClient.DeleteAsync($"api/ServiceDiscovery/{Uri.EscapeDataString(_serviceContract.ServiceName ?? string.Empty)}?securityKey={Uri.EscapeDataString(_serviceContract.SecurityKey ?? string.Empty)}").ConfigureAwait(false))
                {
                    response.EnsureSuccessStatusCode();
                }
            }
            catch (Exception e)
            {
                // Failures are only written to the console; shutdown goes on either way.
                Console.WriteLine("Error Unregistering Service with API Gateway. Service will now exit.");
                Console.WriteLine("Exception: " + e.Message);
            }
        }
    }
}

namespace CYVITIX.Service.Base.Models.Discovery;

/// <summary>
/// A service's registration with the gateway, bound from configuration.
/// </summary>
public class ServiceContract : IServiceContract
{
    public string ServiceName { get; set; } = string.Empty;

    public string ServiceVersion { get; set; } = string.Empty;

    public string ServiceUrl { get; set; } = string.Empty;

    public string SecurityKey { get; set; } = string.Empty;

    public string GatewayUrl { get; set; } = string.Empty;
}

/// <summary>
/// Published on the discovery channel when a service registers (with its contract) or leaves
/// (without one).
/// </summary>
public class ServiceUpdate
{
    public string ServiceName { get; set; } = string.Empty;

    public ServiceContract? ServiceContract { get; set; }
}

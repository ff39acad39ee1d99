namespace CYVITIX.Service.Base.Services.Discovery;
public interface IServiceEndpointResolver
{
    /// <summary>
    /// Try pattern: read endpoint only when this returns true.
    /// </summary>
    bool TryResolve(string serviceName, out ResolvedServiceEndpoint endpoint);
}

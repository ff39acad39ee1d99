/*
 * Read-only service description: name, version, URL, security key, gateway URL.
 */
namespace CYVITIX.Service.Base.Models.Discovery;
public interface IServiceContract
{
    string ServiceName { get; }

    string ServiceVersion { get; }

    string ServiceUrl { get; }

    string SecurityKey { get; }

    string GatewayUrl { get; }
}

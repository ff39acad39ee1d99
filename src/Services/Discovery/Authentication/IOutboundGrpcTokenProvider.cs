/*
 * Supplies a bearer token string asynchronously for outbound gRPC calls.
 */
namespace CYVITIX.Service.Base.Services.Discovery.Authentication;

public interface IOutboundGrpcTokenProvider
{

    Task<string> GetBearerTokenAsync(CancellationToken cancellationToken = default);
}

/*
 * Health check gRPC contract. ServiceContract and OperationContract let protobuf-net.Grpc expose
 * HealthCheckAsync as a call, and CallContext falls back to its default when omitted.
 */
using System.ServiceModel;

using ProtoBuf.Grpc;

using CYVITIX.Service.Base.Models.Request;
using CYVITIX.Service.Base.Models.Responses;

namespace CYVITIX.Service.Base.Services.HealthCheck;

[ServiceContract]
public interface IHealthCheckService
{
    [OperationContract]
    Task<HealthCheckResponse> HealthCheckAsync(HealthCheckRequest request,
        CallContext context = default);
}

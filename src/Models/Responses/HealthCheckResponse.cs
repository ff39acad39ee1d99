/*
 * Ping and health gRPC replies, which carry the base Error through GrpcResponse's ProtoInclude.
 */
using ProtoBuf;

namespace CYVITIX.Service.Base.Models.Responses;

[ProtoContract]
public class PingResponse : GrpcResponse
{
}

[ProtoContract]
public class HealthCheckResponse : GrpcResponse
{
    [ProtoMember(1)]
    public HealthCheckResult? Data { get; set; }
}

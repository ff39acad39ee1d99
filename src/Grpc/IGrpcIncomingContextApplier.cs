/*
 * Applies incoming gRPC context, with overloads for protobuf-net's CallContext and Grpc.Core's
 * ServerCallContext.
 */
using global::Grpc.Core;

using ProtoBuf.Grpc;

namespace CYVITIX.Service.Base.Grpc;

public interface IGrpcIncomingContextApplier
{
    void Apply(CallContext callContext);

    void Apply(ServerCallContext serverCallContext);
}

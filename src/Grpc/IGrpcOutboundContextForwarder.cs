/*
 * Forwards context into the outgoing gRPC Metadata passed in, returning nothing.
 */
using global::Grpc.Core;

namespace CYVITIX.Service.Base.Grpc;

public interface IGrpcOutboundContextForwarder
{
    void Forward(Metadata metadata);
}

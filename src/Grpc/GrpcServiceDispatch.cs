/*
 * Applies the incoming call context to scoped request data and then sends the MediatR request with
 * the call's cancellation token. The order matters: handlers read the request data that Apply has
 * just filled in.
 */
using MediatR;
using ProtoBuf.Grpc;

namespace CYVITIX.Service.Base.Grpc;

public static class GrpcServiceDispatch
{
    public static Task<TResponse> Send<TResponse>(
        IMediator mediator,
        IGrpcIncomingContextApplier contextApplier,
        IRequest<TResponse> request,
        CallContext context)
    {
        contextApplier.Apply(context);
        return mediator.Send(request, context.CancellationToken);
    }
}

/*
 * gRPC server interceptor that passes the ServerCallContext to the context applier for each of the
 * four call kinds, then hands control to the next handler. Apply runs synchronously before the
 * continuation is invoked. Handlers therefore already see the request data, and an exception from
 * Apply stops the call before any handler code runs.
 */
using Grpc.Core;
using Grpc.Core.Interceptors;

namespace CYVITIX.Service.Base.Grpc;

/// <summary>
/// Populates scoped <c>IRequestData</c> from incoming gRPC metadata before any service runs.
/// </summary>
public sealed class IncomingGrpcContextInterceptor : Interceptor
{
    /// <summary>
    /// The applier holds the logic for reading call metadata; the interceptor only fixes when that
    /// logic runs.
    /// </summary>
    private readonly IGrpcIncomingContextApplier _contextApplier;

    public IncomingGrpcContextInterceptor(IGrpcIncomingContextApplier contextApplier)
    {
        _contextApplier = contextApplier;
    }

    public override Task<TResponse> UnaryServerHandler<TRequest, TResponse>(
        TRequest request,
        ServerCallContext context,
        UnaryServerMethod<TRequest, TResponse> continuation)
    {
        _contextApplier.Apply(context);
        return continuation(request, context);
    }

    public override Task ServerStreamingServerHandler<TRequest, TResponse>(
        TRequest request,
        IServerStreamWriter<TResponse> responseStream,
        ServerCallContext context,
        ServerStreamingServerMethod<TRequest, TResponse> continuation)
    {
        // Streaming calls apply the context once per call, not once per message.
        _contextApplier.Apply(context);
        return continuation(request, responseStream, context);
    }

    public override Task<TResponse> ClientStreamingServerHandler<TRequest, TResponse>(
        IAsyncStreamReader<TRequest> requestStream,
        ServerCallContext context,
        ClientStreamingServerMethod<TRequest, TResponse> continuation)
    {
        // The context is applied before any message is read from the request stream.
        _contextApplier.Apply(context);
        return continuation(requestStream, context);
    }

    public override Task DuplexStreamingServerHandler<TRequest, TResponse>(
        IAsyncStreamReader<TRequest> requestStream,
        IServerStreamWriter<TResponse> responseStream,
        ServerCallContext context,
        DuplexStreamingServerMethod<TRequest, TResponse> continuation)
    {
        // For duplex calls it is likewise applied once, before either stream is used.
        _contextApplier.Apply(context);
        return continuation(requestStream, responseStream, context);
    }
}

using Microsoft.Extensions.DependencyInjection;
using CYVITIX.Service.Base.Grpc;

namespace CYVITIX.Service.Base.Extensions;

public static class GrpcServiceCollectionExtensions
{
    /// <summary>
    /// Enables gRPC server support and registers <see cref="IncomingGrpcContextInterceptor"/> (before service handlers).
    /// </summary>
    public static IServiceCollection AddCyvitixIncomingGrpcContext(this IServiceCollection services)
    {
        // Calling AddGrpc here means the interceptor is added through the same options as the gRPC
        // server registration.
        services.AddGrpc(options => options.Interceptors.Add<IncomingGrpcContextInterceptor>());
        return services;
    }

    /// <summary>
    /// Registers the interceptor when <c>services.AddGrpc()</c> was already configured elsewhere.
    /// </summary>
    public static void UseCyvitixIncomingGrpcContext(this global::Grpc.AspNetCore.Server.GrpcServiceOptions options)
    {
        // For hosts that call AddGrpc themselves; calling both this and
        // AddCyvitixIncomingGrpcContext adds the interceptor twice.
        options.Interceptors.Add<IncomingGrpcContextInterceptor>();
    }
}

/*
 * Registers the gRPC server with raised message size limits, the status interceptor, and singleton
 * business-error and message-mapper services.
 */
using Grpc.AspNetCore.Server;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace CalsaBex.Web.GrpcServices;

public static class GrpcServerSetup
{
    // Raised above gRPC's 4 MiB default receive limit.
    public const int MaxReceiveMessageSize = 16 * 1024 * 1024;
    /// <summary>
    /// This allows responses of up to 64 MiB.
    /// </summary>
    public const int MaxSendMessageSize = 64 * 1024 * 1024;

    public static void Configure(GrpcServiceOptions options)
    {
        options.MaxReceiveMessageSize = MaxReceiveMessageSize;
        options.MaxSendMessageSize = MaxSendMessageSize;
        options.Interceptors.Add<GrpcStatusInterceptor>();
    }

    public static IServiceCollection AddPCodeGrpc(this IServiceCollection services)
    {
        // With TryAdd, a registration made earlier for either type is kept instead of being
        // replaced.
        services.TryAddSingleton<GrpcBusinessErrorRegistry>();
        services.TryAddSingleton<GrpcMessageMapper>();
        // The AddGrpc call passes Configure, so the limits and interceptor apply to every gRPC
        // service.
        services.AddGrpc(Configure);
        return services;
    }
}

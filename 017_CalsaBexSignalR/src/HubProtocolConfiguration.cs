using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.DependencyInjection;

namespace CalsaBex.SignalR;

public static class HubProtocolConfiguration
{
    public const string ProtocolName = "messagepack";

    public static IServiceCollection AddPCodeHubProtocol(
        this IServiceCollection services)
    {
        services.AddSignalR(options =>
        {
            // Only the "messagepack" protocol is accepted, so clients requesting JSON or any other
            // hub protocol cannot negotiate a connection.
            options.SupportedProtocols = [ProtocolName];
        }).AddMessagePackProtocol(options =>
        {
            // UntrustedData security limits how deeply client payloads can nest and hardens
            // hash-based collections against crafted keys.
            options.SerializerOptions = MessagePack.MessagePackSerializerOptions.Standard
                .WithResolver(MessagePack.Resolvers.StandardResolverAllowPrivate.Instance)
                .WithSecurity(MessagePack.MessagePackSecurity.UntrustedData);
        });

        return services;
    }
}

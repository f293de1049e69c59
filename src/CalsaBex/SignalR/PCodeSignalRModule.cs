using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using CalsaBex.DomainServices;
using CalsaBex.Orleans;
using CalsaBex.SignalR.Hubs;
using Volo.Abp.AspNetCore.SignalR;
using Volo.Abp.Modularity;

namespace CalsaBex.SignalR;

/// <summary>
/// Depending on the ABP SignalR module makes it configure before this one, so hub services exist
/// when the protocol and notifier are registered.
/// </summary>
[DependsOn(typeof(AbpAspNetCoreSignalRModule))]
public class PCodeSignalRModule : AbpModule
{
    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        // Singletons hold no per-request state and are shared by every hub call.
        context.Services.AddSingleton<IMessageService, MessageService>();

        // Plan-change notifier that broadcasts to every connected client.
        context.Services.AddSingleton<IScheduledPlanChangeNotifier, ScheduledPlanChangeNotifier>();

        // The gRPC session messaging service answers user questions through this service outside
        // any hub connection; the answers use neither the connection nor its clients and groups.
        context.Services.AddTransient<ISubscriptionDomainService>(provider => new SubscriptionDomainService(
            provider.GetRequiredService<global::Orleans.IGrainFactory>(),
            provider.GetRequiredService<ILogger<SubscriptionDomainService>>(),
            provider.GetRequiredService<ISessionRepository>(),
            null!,
            null!,
            null!,
            provider.GetRequiredService<IHistoricalMessageFilter>()));

        HubProtocolConfiguration.AddPCodeHubProtocol(context.Services);
    }
}

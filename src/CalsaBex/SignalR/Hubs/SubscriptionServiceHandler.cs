/*
 * Runs subscription operations for hub calls. Each call gets its own service scope and unit of
 * work, with a newly built SubscriptionDomainService bound to the caller's context, clients and
 * groups. Both InvokeAsync overloads go through RunInUoWAsync, which completes the unit of work on
 * success and rolls back and rethrows on failure. DebounceInvokeAsync uses a static timestamp map
 * to let an operation through per catalog and connection only when more than a second has passed
 * since the last call it let through.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using CalsaBex.DomainServices;
using Volo.Abp.Domain.Services;
using Volo.Abp.Uow;

namespace CalsaBex.SignalR.Hubs;

[AutoConstructor]
public partial class SubscriptionServiceHandler : DomainService, ISubscriptionServiceHandler
{
    private readonly IServiceProvider _serviceProvider;

    /// <summary>
    /// Keyed by catalog plus connection id; the value is the time of the last call let through.
    /// </summary>
    private static readonly ConcurrentDictionary<string, DateTime>
        DebounceTracker = new();

    private static readonly TimeSpan DebounceInterval = TimeSpan.FromSeconds(1);

    public async Task InvokeAsync(
        HubCallerContext context,
        IHubClients<IMessageClient> clients,
        IGroupManager groups,
        Func<ISubscriptionDomainService, Task> operation)
    {
        // Wraps the void operation in one returning true so it can share the generic unit-of-work
        // path.
        await RunInUoWAsync(context, clients, groups, async service =>
        {
            await operation(service);
            return true;
        });
    }

    public Task<TResult> InvokeAsync<TResult>(
        HubCallerContext context,
        IHubClients<IMessageClient> clients,
        IGroupManager groups,
        Func<ISubscriptionDomainService, Task<TResult>> operation)
    {
        return RunInUoWAsync(context, clients, groups, operation);
    }

    public async Task DebounceInvokeAsync(
        HubCallerContext context,
        IHubClients<IMessageClient> clients,
        IGroupManager groups,
        Func<ISubscriptionDomainService, Task> operation,
        string debounceCatalog)
    {
        var sessionId = context.ConnectionId;
        var now = DateTime.UtcNow;

        var dictKey = debounceCatalog + ":" + sessionId;

        // The stored time changes only when more than a second has passed, so skipped calls do not
        // extend the window. Example: first call at 0s stores and returns now, so it runs. A call
        // at 0.4s returns 0s, so it is skipped. A call at 1.5s stores 1.5s and returns now, so it
        // runs.
        var lastCallTime = DebounceTracker.AddOrUpdate(dictKey, now, (key, oldValue) =>
            now - oldValue > DebounceInterval ? now : oldValue);

        if (now - lastCallTime > DebounceInterval || lastCallTime == now)
        {
            // Runs only on calls that are let through, removing entries older than ten seconds.
            CleanupOldEntries();

            Logger.LogInformation("Executing debounced call for catalog '{DebounceCatalog}' with sessionId: {SessionId}",
                debounceCatalog,
                sessionId);

            await InvokeAsync(context, clients, groups, operation);
        }
        else
        {
            Logger.LogInformation("Debounced call skipped for catalog '{DebounceCatalog}' with sessionId: {SessionId}",
                debounceCatalog, sessionId);
        }
    }

    private static void CleanupOldEntries()
    {
        var now = DateTime.UtcNow;
        var expiredEntries = new List<string>();

        foreach (var entry in DebounceTracker)
        {
            if (now - entry.Value > TimeSpan.FromSeconds(10))
                expiredEntries.Add(entry.Key);
        }

        foreach (var key in expiredEntries)
        {
            DebounceTracker.TryRemove(key, out _);
        }
    }

    private async Task<TResult> RunInUoWAsync<TResult>(
        HubCallerContext context,
        IHubClients<IMessageClient> clients,
        IGroupManager groups,
        Func<ISubscriptionDomainService, Task<TResult>> operation)
    {
        // Each call gets a fresh scope, so repository and unit-of-work services are not shared
        // between hub calls.
        await using var scope = _serviceProvider.CreateAsyncScope();
        var unitOfWorkManager = scope.ServiceProvider.GetRequiredService<IUnitOfWorkManager>();

        using var uow = unitOfWorkManager.Begin(new AbpUnitOfWorkOptions());
        try
        {
            var service = CreateService(scope.ServiceProvider, context, clients, groups);
            var result = await operation(service);
            await uow.CompleteAsync();
            return result;
        }
        catch (Exception)
        {
            // The exception is rethrown after rollback, so the caller still sees the failure.
            await uow.RollbackAsync();
            throw;
        }
    }

    private static SubscriptionDomainService CreateService(
        IServiceProvider provider,
        HubCallerContext context,
        IHubClients<IMessageClient> clients,
        IGroupManager groups)
    {
        // Built by hand because the hub context, clients and groups come from the current call
        // rather than from the container.
        return new SubscriptionDomainService(
            provider.GetRequiredService<global::Orleans.IGrainFactory>(),
            provider.GetRequiredService<ILogger<SubscriptionDomainService>>(),
            provider.GetRequiredService<ISessionRepository>(),
            context,
            clients,
            groups,
            provider.GetRequiredService<IHistoricalMessageFilter>());
    }
}

/*
 * Drives the registry's idle expiry from a hosted loop. Each tick takes a snapshot of expired ids,
 * then passes each one back to StopExpiredAsync, which rechecks the entry and its heartbeat under
 * the registry's gate. On shutdown the loop ends first, then every instance is stopped.
 */
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace CalsaBex.DomainServices;

/// <summary>
/// Stops managed Code Server instances whose idle TTL has passed, once per sweep interval, and
/// stops all of them when the host shuts down.
/// </summary>
public sealed class CodeServerInstanceSweeper(
    CodeServerInstanceRegistry registry,
    TimeProvider timeProvider,
    ILogger<CodeServerInstanceSweeper> logger) : BackgroundService
{
    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        // Ticks follow the injected clock, so the first sweep comes one full interval after start;
        // the interval is read once, here.
        using var timer = new PeriodicTimer(registry.SweepInterval, timeProvider);
        try
        {
            while (await timer.WaitForNextTickAsync(stoppingToken))
            {
                // Only non-cancellation errors are swallowed, so one bad sweep keeps the loop
                // alive while shutdown still leaves through the outer catch.
                try
                {
                    await SweepOnceAsync(stoppingToken);
                }
                catch (Exception exception) when (exception is not OperationCanceledException)
                {
                    logger.LogWarning(exception, "Managed Code Server sweep failed; retrying on the next tick.");
                }
            }
        }
        catch (OperationCanceledException) when (stoppingToken.IsCancellationRequested)
        {
        }
    }

    public override async Task StopAsync(CancellationToken cancellationToken)
    {
        // Ending the loop first means no new sweep starts while StopAllAsync runs.
        await base.StopAsync(cancellationToken);
        try
        {
            await registry.StopAllAsync(cancellationToken);
        }
        catch (Exception exception)
        {
            logger.LogWarning(exception, "Failed to stop all managed Code Server instances during shutdown.");
        }
    }

    /// <summary>
    /// One failing instance does not stop the sweep of the others.
    /// </summary>
    internal async Task SweepOnceAsync(CancellationToken cancellationToken)
    {
        foreach (var instanceId in registry.GetExpiredInstanceIds())
        {
            try
            {
                await registry.StopExpiredAsync(instanceId, cancellationToken);
            }
            catch (Exception exception) when (exception is not OperationCanceledException)
            {
                logger.LogWarning(exception, "Failed to stop expired Code Server instance {InstanceId}.", instanceId);
            }
        }
    }
}

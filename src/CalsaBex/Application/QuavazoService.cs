/*
 * Adds a finished execution's token count to a global counter grain, using a dedupe key built from
 * the trimmed execution message id. Calls with a blank id or no positive token count return
 * without touching the grain.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Orleans;
using CalsaBex.DomainServices;
using CalsaBex.Orleans;

namespace CalsaBex.Application;

public sealed class QuavazoService : IQuavazoService
{
    private readonly IGrainFactory _grainFactory;

    public QuavazoService(IGrainFactory grainFactory) => _grainFactory = grainFactory;

    public async Task AddFromExecutionAsync(string executionMessageId, string heroId, long tokenCount, DateTime completedAtUtc, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        if (string.IsNullOrWhiteSpace(executionMessageId))
        {
            return;
        }

        var normalizedExecutionMessageId = executionMessageId.Trim();
        // An unset (default) time falls back to now. A local or unspecified kind is converted to
        // UTC.
        var effectiveCompletedAtUtc = completedAtUtc == default
            ? DateTime.UtcNow
            : completedAtUtc.Kind == DateTimeKind.Utc
                ? completedAtUtc
                : completedAtUtc.ToUniversalTime();
        // Negative counts clamp to 0, so -5 becomes 0 and the check below returns early.
        var normalizedTokenCount = Math.Max(0, tokenCount);

        if (normalizedTokenCount <= 0)
        {
            return;
        }

        await _grainFactory.GetGlobalCounterGrain().IncrementAsync(
            SystemHistoryFactory.CreateCounterMutation(
                metric: "tokenTotal",
                delta: normalizedTokenCount,
                dedupeKey: "token-total:" + normalizedExecutionMessageId,
                occurredAtUtc: effectiveCompletedAtUtc));
    }
}

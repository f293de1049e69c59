/*
 * Converts the global counter grain's snapshot into the DTO returned to callers, copying each
 * project, session, proposal and token counter along with the last-update time. The service keeps
 * no state of its own, so every call asks the grain again.
 */
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Orleans;
using Orleans;

namespace CalsaBex.Application.Services;

/// <summary>
/// Reads the platform-wide counters (projects, sessions, proposals, tokens) from the global
/// counter grain.
/// </summary>
public sealed class GlobalCounterAppService : IGlobalCounterAppService
{
    private readonly IGrainFactory _grainFactory;

    public GlobalCounterAppService(IGrainFactory grainFactory)
    {
        _grainFactory = grainFactory;
    }

    public async Task<GlobalCounterSnapshotDto> GetSnapshotAsync(CancellationToken cancellationToken = default)
    {
        // Cancellation is checked only here, before the grain is called. The grain call below
        // takes no token, so once it starts it runs to completion.
        cancellationToken.ThrowIfCancellationRequested();
        var snapshot = await _grainFactory.GetGlobalCounterGrain().GetSnapshotAsync();
        // Fields are copied one by one, so a counter added to the grain snapshot stays out of the
        // DTO until it is mapped here.
        return new GlobalCounterSnapshotDto
        {
            ProjectCreatedCount = snapshot.ProjectCreatedCount,
            SessionCreatedCount = snapshot.SessionCreatedCount,
            SessionArchivedCount = snapshot.SessionArchivedCount,
            SessionDeletedCount = snapshot.SessionDeletedCount,
            ProposalOptimizedCount = snapshot.ProposalOptimizedCount,
            ProposalGeneratedCount = snapshot.ProposalGeneratedCount,
            ProposalExecutedCount = snapshot.ProposalExecutedCount,
            ProposalArchivedCount = snapshot.ProposalArchivedCount,
            TokenInputTotal = snapshot.TokenInputTotal,
            TokenCachedInputTotal = snapshot.TokenCachedInputTotal,
            TokenOutputTotal = snapshot.TokenOutputTotal,
            TokenCachedOutputTotal = snapshot.TokenCachedOutputTotal,
            TokenTotal = snapshot.TokenTotal,
            LastUpdatedUtc = snapshot.LastUpdatedUtc
        };
    }
}

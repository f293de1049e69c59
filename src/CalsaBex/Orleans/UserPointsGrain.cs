/*
 * Keeps a per-user points balance in Orleans persistent state and applies batches of point grants
 * at most once per idempotency key. ApplyBatchAsync first fills in missing state fields. It then
 * skips invalid grants and keys already seen, adds up the rest, and writes state only when at
 * least one grant was applied. Snapshots read the same state without writing it. ResetStateAsync
 * hands the state to a helper that clears it and then deactivates the grain.
 */
using Orleans;
using Orleans.Runtime;
using CalsaBex.Orleans.State;

namespace CalsaBex.Orleans;

internal sealed class UserPointsGrain : Grain, IUserPointsGrain, IResettableGrain
{
    private readonly IPersistentState<UserPointsState> _state;

    public UserPointsGrain(
        [PersistentState("user-points", "Default")]
        IPersistentState<UserPointsState> state)
    {
        _state = state;
    }

    public Task ResetStateAsync()
    {
        return GrainResetHelper.ClearAndDeactivateAsync(
            _state,
            null,
            () => DeactivateOnIdle());
    }

    public Task<UserPointsSnapshot> GetSnapshotAsync()
    {
        // Defaults may be filled in memory here, but a snapshot never persists them.
        EnsureInitialized();
        return Task.FromResult(BuildSnapshot());
    }

    public async Task<UserPointsBatchResult> ApplyBatchAsync(UserPointsBatchRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);
        // The request's user id is used only when the state has none yet. An existing user id is
        // never overwritten.
        EnsureInitialized(request.UserId);
        var grants = request.Grants ?? [];

        var appliedPoints = 0L;
        var appliedGrantCount = 0;
        var duplicateGrantCount = 0;
        // Starting from the stored time keeps UpdatedAtUtc from moving back. Example: stored 10:00
        // with grants at 09:00 and 11:00 gives 11:00, while a grant at 09:00 alone leaves 10:00.
        DateTime? latestOccurredAtUtc = _state.State.UpdatedAtUtc;

        foreach (var grant in grants)
        {
            if (!IsValidGrant(grant))
            {
                continue;
            }

            var idempotencyKey = NormalizeIdempotencyKey(grant.IdempotencyKey);
            // Keys are trimmed, and a set created by EnsureInitialized compares them ignoring
            // case. So " A1" and "a1" count as one key, including when both appear in the same
            // batch.
            if (!_state.State.ProcessedSourceKeys.Add(idempotencyKey))
            {
                duplicateGrantCount++;
                continue;
            }

            appliedPoints += grant.Amount;
            appliedGrantCount++;
            // A grant with no time (default DateTime) is stamped with the current UTC time.
            var occurredAtUtc = NormalizeUtc(grant.OccurredAtUtc == default ? DateTime.UtcNow : grant.OccurredAtUtc);
            latestOccurredAtUtc = latestOccurredAtUtc == null || occurredAtUtc > latestOccurredAtUtc
                ? occurredAtUtc
                : latestOccurredAtUtc;
        }

        // Nothing is written when every grant was invalid or a duplicate. Keys are only added for
        // applied grants, so none are lost.
        if (appliedGrantCount > 0)
        {
            _state.State.Balance += appliedPoints;
            // Any batch that applies points sets the rules version to "v1", whatever it was
            // before.
            _state.State.RulesVersion = "v1";
            _state.State.UpdatedAtUtc = latestOccurredAtUtc ?? DateTime.UtcNow;
            await _state.WriteStateAsync();
        }

        return new UserPointsBatchResult
        {
            UserId = _state.State.UserId,
            Balance = _state.State.Balance,
            AppliedPoints = appliedPoints,
            AppliedGrantCount = appliedGrantCount,
            DuplicateGrantCount = duplicateGrantCount,
            RulesVersion = _state.State.RulesVersion,
            UpdatedAtUtc = _state.State.UpdatedAtUtc
        };
    }

    private void EnsureInitialized(string? userId = null)
    {
        _state.State.UserId = NormalizeUserId(string.IsNullOrWhiteSpace(_state.State.UserId)
            ? userId
            : _state.State.UserId);

        _state.State.RulesVersion = string.IsNullOrWhiteSpace(_state.State.RulesVersion)
            ? "v1"
            : _state.State.RulesVersion.Trim();

        // State loaded from storage may lack the key set. Only a set created here gets the
        // case-insensitive comparer.
        _state.State.ProcessedSourceKeys ??= new HashSet<string>(StringComparer.OrdinalIgnoreCase);
    }

    private UserPointsSnapshot BuildSnapshot()
    {
        return new UserPointsSnapshot
        {
            UserId = _state.State.UserId,
            Balance = _state.State.Balance,
            RulesVersion = _state.State.RulesVersion,
            UpdatedAtUtc = _state.State.UpdatedAtUtc
        };
    }

    private static bool IsValidGrant(UserPointsGrantRequest grant)
    {
        return grant != null &&
            grant.Amount > 0 &&
            !string.IsNullOrWhiteSpace(grant.IdempotencyKey) &&
            Application.UserPointsRuleCatalog.IsConfiguredGrant(grant);
    }

    private static string NormalizeIdempotencyKey(string idempotencyKey)
    {
        return idempotencyKey.Trim();
    }

    private static string NormalizeUserId(string? userId)
    {
        // A blank id falls back to one shared fixed id.
        return string.IsNullOrWhiteSpace(userId) ? "__global_single_user__" : userId.Trim();
    }

    /// <summary>
    /// A value of Unspecified kind is taken as already UTC and relabelled, not converted.
    /// </summary>
    private static DateTime NormalizeUtc(DateTime value)
    {
        return value.Kind switch
        {
            DateTimeKind.Utc => value,
            DateTimeKind.Local => value.ToUniversalTime(),
            _ => DateTime.SpecifyKind(value, DateTimeKind.Utc)
        };
    }
}

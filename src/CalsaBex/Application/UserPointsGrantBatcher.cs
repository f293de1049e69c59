/*
 * Sends point grants to per-user grains in batches. It drops null and unconfigured grants, groups
 * the rest by user and removes duplicates by idempotency key within each user. It then awaits one
 * batch call per user in turn and collects the results.
 */
using System.Linq;
using CalsaBex.Orleans;

namespace CalsaBex.Application;

public static class UserPointsGrantBatcher
{
    public static async Task<IReadOnlyList<UserPointsBatchResult>> FlushAsync(
        global::Orleans.IGrainFactory grainFactory,
        IEnumerable<UserPointsGrantRequest> grants)
    {
        ArgumentNullException.ThrowIfNull(grainFactory);
        ArgumentNullException.ThrowIfNull(grants);

        // User ids are trimmed and compared ignoring case, and all blank ids share one placeholder
        // bucket.
        var validGrants = grants
            .Where(grant => grant is not null && UserPointsRuleCatalog.IsConfiguredGrant(grant))
            .Select(grant => grant!)
            .GroupBy(
                grant => NormalizeUserId(grant.UserId),
                StringComparer.OrdinalIgnoreCase);
        var results = new List<UserPointsBatchResult>();

        foreach (var group in validGrants)
        {
            // Keys that match after trimming and ignoring case collapse to their earliest grant,
            // e.g. "a1" at 10:00 and " A1" at 09:00 keep the 09:00 one. The grants that remain are
            // sent oldest first.
            var deduped = group
                .GroupBy(grant => grant.IdempotencyKey.Trim(), StringComparer.OrdinalIgnoreCase)
                .Select(sameKey => sameKey
                    .OrderBy(item => item.OccurredAtUtc)
                    .First())
                .OrderBy(item => item.OccurredAtUtc)
                .ToList();

            if (deduped.Count == 0)
            {
                continue;
            }

            var grain = grainFactory.GetUserPointsGrain(group.Key);
            var result = await grain.ApplyBatchAsync(new UserPointsBatchRequest
            {
                UserId = group.Key,
                Grants = deduped
            });
            results.Add(result);
        }

        return results;
    }

    private static string NormalizeUserId(string? userId)
        => string.IsNullOrWhiteSpace(userId)
            ? "__global_single_user__"
            : userId.Trim();
}

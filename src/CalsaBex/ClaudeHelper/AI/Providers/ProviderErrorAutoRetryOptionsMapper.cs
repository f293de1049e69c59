/*
 * Picks the retry snapshot from the request's option settings and uses
 * ProviderErrorAutoRetryExecutionSnapshot.Default whenever TryFromSettings returns false; a null
 * request throws.
 */
using CalsaBex.ClaudeHelper.AI.Models;
using CalsaBex.Models;

namespace CalsaBex.ClaudeHelper.AI.Providers;

internal static class ProviderErrorAutoRetryOptionsMapper
{
    public static ProviderErrorAutoRetryExecutionSnapshot ResolveSnapshot(AIRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);

        return ProviderErrorAutoRetryExecutionSnapshot.TryFromSettings(
            request.Options?.Settings,
            out var snapshot)
            ? snapshot
            : ProviderErrorAutoRetryExecutionSnapshot.Default;
    }
}

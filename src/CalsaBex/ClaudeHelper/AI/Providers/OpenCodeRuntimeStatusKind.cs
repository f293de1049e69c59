/*
 * Four runtime states pinned to values 0 to 3: skipped, initializing, ready, unhealthy.
 */
namespace CalsaBex.ClaudeHelper.AI.Providers;

public enum OpenCodeRuntimeStatusKind
{
    Skipped = 0,
    Initializing = 1,
    Ready = 2,
    Unhealthy = 3
}

/*
 * Keeps a per-run environment dictionary in an AsyncLocal slot, so it flows down the current async
 * call chain without touching other flows. Push stores a value and returns a scope that puts back
 * the value seen before it, so nested pushes must be disposed in reverse order. PushIfNeededAsync
 * resolves and pushes only when a resolver is given and no environment is set yet; otherwise it
 * returns a scope that does nothing. LocateSync reads this value as its second fallback.
 */
using TallaTia.Libs.Core.Environment;

namespace CalsaBex.ClaudeHelper.Utils;

/// <summary>
/// Carries the CalsaBex runtime environment resolved for an agent run without changing globally discovered CLI paths.
/// The async-local value ends with the run rather than leaking into later calls on worker threads.
/// </summary>
public static class AgentCliRuntimeEnvironmentScope
{
    private static readonly AsyncLocal<IReadOnlyDictionary<string, string?>?> CurrentEnvironmentSlot = new();

    public static IReadOnlyDictionary<string, string?>? CurrentEnvironment => CurrentEnvironmentSlot.Value;

    public static IDisposable Push(IReadOnlyDictionary<string, string?> environment)
    {
        ArgumentNullException.ThrowIfNull(environment);
        // The earlier value is captured so that disposing the returned scope unwinds exactly one
        // level of nesting.
        var previous = CurrentEnvironmentSlot.Value;
        CurrentEnvironmentSlot.Value = environment;
        return new RestoreScope(previous);
    }

    public static async ValueTask<IAsyncDisposable> PushIfNeededAsync(
        IRuntimeEnvironmentResolver? resolver,
        CancellationToken cancellationToken = default)
    {
        // An environment that is already set wins, so the resolver is not called and an inner run
        // reuses the outer run's environment.
        if (resolver is null || CurrentEnvironmentSlot.Value is not null)
        {
            return NoopAsyncDisposable.Instance;
        }

        var resolved = await resolver.ResolveAsync(cancellationToken);
        // Wraps the synchronous restore scope so callers can use `await using`; disposing it
        // restores the value as it was before this push.
        return new AsyncScope(Push(resolved));
    }

    private sealed class RestoreScope(IReadOnlyDictionary<string, string?>? previousEnvironment) : IDisposable
    {
        /// <summary>
        /// Sets the slot back to the value seen at Push time, regardless of anything pushed since.
        /// </summary>
        public void Dispose() => CurrentEnvironmentSlot.Value = previousEnvironment;
    }

    private sealed class AsyncScope(IDisposable innerScope) : IAsyncDisposable
    {
        public ValueTask DisposeAsync()
        {
            innerScope.Dispose();
            return ValueTask.CompletedTask;
        }
    }

    private sealed class NoopAsyncDisposable : IAsyncDisposable
    {
        public static NoopAsyncDisposable Instance { get; } = new();

        public ValueTask DisposeAsync() => ValueTask.CompletedTask;
    }
}

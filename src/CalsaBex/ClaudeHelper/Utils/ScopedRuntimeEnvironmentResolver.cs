using TallaTia.Libs.Core.Environment;

namespace CalsaBex.ClaudeHelper.Utils;

/// <summary>
/// Provides the process-wide startup contract when no CLI turn-specific environment is active.
/// When a scoped value exists, the environment used at process start is returned verbatim.
/// </summary>
public sealed class ScopedRuntimeEnvironmentResolver : IRuntimeEnvironmentResolver
{
    private readonly IRuntimeEnvironmentResolver _inner;

    public ScopedRuntimeEnvironmentResolver(IRuntimeEnvironmentResolver inner)
    {
        _inner = inner ?? throw new ArgumentNullException(nameof(inner));
    }

    public Task<IReadOnlyDictionary<string, string>> ResolveAsync(
        CancellationToken cancellationToken = default)
    {
        var scopedEnvironment = AgentCliRuntimeEnvironmentScope.CurrentEnvironment;
        // A scoped environment is returned as is; its null values are passed through under a
        // non-null dictionary type.
        return scopedEnvironment is null
            ? _inner.ResolveAsync(cancellationToken)
            : Task.FromResult<IReadOnlyDictionary<string, string>>(scopedEnvironment!);
    }
}

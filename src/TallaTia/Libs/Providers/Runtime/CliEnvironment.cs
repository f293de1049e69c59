using TallaTia.Libs.Core.Environment;

namespace TallaTia.Libs.Providers.Runtime;

/// <summary>
/// The environment an agent CLI is started with: what the runtime resolver gives (for example
/// the local backend's address), with the run's own variables laid over it.
/// </summary>
public static class CliEnvironment
{
    public static async Task<IReadOnlyDictionary<string, string>> ResolveAsync(
        IRuntimeEnvironmentResolver? resolver,
        IReadOnlyDictionary<string, string>? overrides,
        CancellationToken cancellationToken)
    {
        var environment = new Dictionary<string, string>(StringComparer.Ordinal);
        if (resolver is not null)
        {
            foreach (var (key, value) in await resolver.ResolveAsync(cancellationToken).ConfigureAwait(false))
            {
                environment[key] = value;
            }
        }

        foreach (var (key, value) in overrides ?? new Dictionary<string, string>())
        {
            environment[key] = value;
        }

        return environment;
    }
}

namespace TallaTia.Libs.Core.Environment;

/// <summary>Resolves the environment variables an agent CLI process is started with.</summary>
public interface IRuntimeEnvironmentResolver
{
    Task<IReadOnlyDictionary<string, string>> ResolveAsync(CancellationToken cancellationToken = default);
}

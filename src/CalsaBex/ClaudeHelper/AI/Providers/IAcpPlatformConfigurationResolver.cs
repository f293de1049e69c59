using CalsaBex.ClaudeHelper.AI.Providers;

namespace CalsaBex.ClaudeHelper.AI.Providers;

/// <summary>
/// Resolves ACP platform configurations by provider name.
/// </summary>
public interface IAcpPlatformConfigurationResolver
{
    /// <summary>
    /// Resolves the platform configuration for a given provider name.
    /// </summary>
    /// <param name="providerName">The provider name to look up (case-insensitive)</param>
    /// <returns>The platform configuration</returns>
    /// <exception cref="InvalidOperationException">Thrown when no configuration is found</exception>
    IAcpPlatformConfiguration Resolve(string providerName);
}

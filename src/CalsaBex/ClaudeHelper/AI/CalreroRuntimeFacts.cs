namespace CalsaBex.ClaudeHelper.AI;

/// <summary>
/// Provides runtime information about the current TallaTia environment.
/// </summary>
/// <param name="ProductVersion">The TallaTia product version (e.g., "0.8.1-beta.2").</param>
/// <param name="DeploymentType">The deployment type (e.g., "desktop", "server").</param>
/// <param name="Language">The UI/response language preference (e.g., "en", "zh-CN").</param>
public sealed record CalreroRuntimeFacts(
    string? ProductVersion,
    string? DeploymentType,
    string? Language
);

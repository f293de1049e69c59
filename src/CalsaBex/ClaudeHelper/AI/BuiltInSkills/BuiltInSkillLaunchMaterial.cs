/*
 * Describes which skill directories a provider launch should receive. Built-in skills sit under a
 * root directory, and optional user skills sit under a plugin directory. It also lists the
 * provider types that support such launches.
 */
using CalsaBex.Models;

namespace CalsaBex.ClaudeHelper.AI.BuiltInSkills;

public sealed record UserSkillLaunchMaterial(
    string? PluginDirectory,
    IReadOnlyList<string> SkillDirectories)
{
    public bool HasSkills => SkillDirectories.Count > 0;
}

public sealed record BuiltInSkillLaunchMaterial(
    string? RootDirectory,
    IReadOnlyList<string> SkillDirectories,
    UserSkillLaunchMaterial? UserSkills = null)
{
    public static BuiltInSkillLaunchMaterial None { get; } = new(null, Array.Empty<string>());

    /// <summary>
    /// Built-in skills count only when a root is set and at least one directory is listed, so a
    /// directory list without a root still reports false.
    /// </summary>
    public bool HasBuiltInSkills => RootDirectory is not null && SkillDirectories.Count > 0;

    public bool HasUserSkills => UserSkills?.HasSkills == true;

    public bool HasSkills => HasBuiltInSkills || HasUserSkills;
}

public static class BuiltInSkillLaunchSupport
{
    public static IReadOnlyList<AIProviderType> SupportedProviderTypes { get; } =
    [
        AIProviderType.ClaudeCodeCli,
        AIProviderType.CodexCli,
        AIProviderType.OpenCodeCli,
        AIProviderType.QoderCli,
        AIProviderType.KimiCli
    ];

    public static bool IsSupported(AIProviderType providerType) => SupportedProviderTypes.Contains(providerType);
}

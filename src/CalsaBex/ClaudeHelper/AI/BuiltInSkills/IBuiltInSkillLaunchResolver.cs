using CalsaBex.Models;

namespace CalsaBex.ClaudeHelper.AI.BuiltInSkills;

/// <summary>
/// Resolves the minimal startup materials required to launch a session with
/// the built-in Calrero skills enabled.
/// </summary>
public interface IBuiltInSkillLaunchResolver
{
    /// <summary>
    /// Synchronous; the material depends on both the provider type and the hero ID.
    /// </summary>
    BuiltInSkillLaunchMaterial Resolve(AIProviderType providerType, string heroId);
}

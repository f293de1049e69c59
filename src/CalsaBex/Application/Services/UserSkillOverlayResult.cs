namespace CalsaBex.Application.Services;

/// <summary>
/// View-only overlay entry for a user-added skill base: the vault-relative injected folder path paired with the
/// skills discovered inside it.
/// </summary>
public sealed record UserSkillOverlayResult(string FolderPath, IReadOnlyList<LaunchSkill> Skills);

namespace CalsaBex.Application.Services;

/// <summary>Whether a gallery task is installed here, and at which version.</summary>
public sealed record CommunityGalleryInstallationState(bool Installed, bool Enabled, string? InstalledVersion, string? Icon)
{
    public static CommunityGalleryInstallationState NotInstalled { get; } = new(false, false, null, null);
}

public sealed record CommunityGalleryIndexResult(
    bool Succeeded,
    CommunityGalleryIndex? Index,
    DateTimeOffset? RetrievedAt,
    bool Stale,
    IReadOnlyDictionary<string, CommunityGalleryInstallationState> InstallationStates,
    string? Error,
    CommunityGalleryFailureReason Reason,
    IReadOnlyList<PresetTaskPluginDiagnostic> Diagnostics);

public sealed record CommunityGalleryDetailResult(
    bool Succeeded,
    CommunityGalleryTaskDetail? Detail,
    CommunityGalleryInstallationState InstallationState,
    string? Error,
    CommunityGalleryFailureReason Reason,
    IReadOnlyList<PresetTaskPluginDiagnostic> Diagnostics);

public sealed record CommunityGalleryInstallResult(
    bool Succeeded,
    string? TaskId,
    CommunityPresetInstallationRecord? Installation,
    CommunityGalleryInstallationState InstallationState,
    string? Error,
    CommunityGalleryFailureReason Reason,
    IReadOnlyList<PresetTaskPluginDiagnostic> Diagnostics);

public sealed record CommunityGalleryUpgradeResult(
    bool Succeeded,
    string? TaskId,
    CommunityPresetInstallationRecord? Installation,
    CommunityGalleryInstallationState InstallationState,
    string? Error,
    CommunityGalleryFailureReason Reason,
    IReadOnlyList<PresetTaskPluginDiagnostic> Diagnostics);

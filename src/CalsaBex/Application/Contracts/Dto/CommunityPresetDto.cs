/*
 * Request and response shapes for installing, enabling and listing community presets. An install
 * request carries the archive as Base64 text plus optional expected id, version and SHA-256
 * values. Operation responses report success, an error, diagnostics and the resulting installation
 * record, whose risk flags show which kinds of content the preset declares. The list types
 * describe local task items with their source, installation and management kinds and pair them
 * with diagnostics.
 */
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

public sealed class CommunityPresetInstallRequestDto
{
    /// <summary>
    /// Defaults to an empty string, not null, so an omitted archive arrives as empty text.
    /// </summary>
    public string ArchiveBase64 { get; set; } = string.Empty;
    public string? ExpectedPresetId { get; set; }
    public string? ExpectedVersion { get; set; }
    public string? ExpectedSha256 { get; set; }
    public string? Publisher { get; set; }
    public string? SourceReference { get; set; }
}

public sealed class CommunityPresetEnabledRequestDto
{
    public bool Enabled { get; set; }
}

public sealed class CommunityPresetRiskDto
{
    public bool DeclaresCommands { get; set; }

    public bool DeclaresSkills { get; set; }

    public bool DeclaresHooks { get; set; }

    public bool DeclaresCliRequirements { get; set; }
}

public sealed class CommunityPresetInstallationDto
{
    public string PresetId { get; set; } = string.Empty;

    public string Version { get; set; } = string.Empty;

    public string Publisher { get; set; } = string.Empty;

    public string? Namespace { get; set; }

    public string ArchiveSha256 { get; set; } = string.Empty;

    public string RelativeDirectory { get; set; } = string.Empty;

    public string? SourceReference { get; set; }

    public System.DateTimeOffset InstalledAtUtc { get; set; }

    public bool Enabled { get; set; }

    public CommunityPresetRiskDto Risks { get; set; } = new();

    public string? SourceId { get; set; }

    public string? Icon { get; set; }
}

public sealed class CommunityPresetOperationResponseDto
{
    public bool Succeeded { get; set; }

    public string? PresetId { get; set; }

    public string? Error { get; set; }

    public List<PresetTaskPluginDiagnosticDto> Diagnostics { get; set; } = new();

    /// <summary>
    /// Installation is nullable, so a response may carry no installation record at all.
    /// </summary>
    public CommunityPresetInstallationDto? Installation { get; set; }
}

public sealed class LocalCalreroTaskListItemDto
{
    public string PresetId { get; set; } = string.Empty;

    public string DisplayName { get; set; } = string.Empty;

    public string Version { get; set; } = string.Empty;

    public string SourceKind { get; set; } = string.Empty;

    public string InstallationKind { get; set; } = string.Empty;

    /// <summary>
    /// Unlike the other string fields, ManagementKind defaults to "hagitask" rather than empty when
    /// it is not set.
    /// </summary>
    public string ManagementKind { get; set; } = "hagitask";

    public bool Enabled { get; set; }

    public bool IsRemovable { get; set; }

    public string Publisher { get; set; } = string.Empty;

    public string RelativeDirectory { get; set; } = string.Empty;

    public string? SourceReference { get; set; }

    public string? ArchiveSha256 { get; set; }

    /// <summary>
    /// Unlike InstalledAtUtc on the installation record, this one is nullable, so a list item may
    /// carry no install time.
    /// </summary>
    public System.DateTimeOffset? InstalledAtUtc { get; set; }

    public CommunityPresetRiskDto Risks { get; set; } = new();

    public string? SourceId { get; set; }

    public string? Icon { get; set; }

    public string? Description { get; set; }

    public bool IsSessionCreationOnly { get; set; }
}

public sealed class LocalCalreroTaskListResponseDto
{
    public List<LocalCalreroTaskListItemDto> Items { get; set; } = new();

    public List<PresetTaskPluginDiagnosticDto> Diagnostics { get; set; } = new();
}

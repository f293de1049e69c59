/*
 * Extends the shared error DTO with a feature's DLC state. Required strings default to empty so
 * they are never null, and the plain flags default to false.
 */
using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Web.Dlc;

public sealed class DlcFeatureDisabledErrorDto : ErrorDto
{
    public string FeatureKey { get; set; } = string.Empty;
    public string DlcId { get; set; } = string.Empty;
    public string DisplayName { get; set; } = string.Empty;
    public string Status { get; set; } = string.Empty;
    public bool IsInstalled { get; set; }
    public bool IsEnabled { get; set; }
    public bool IsVerified { get; set; }
    public bool IsActive { get; set; }
    public string? FailureReason { get; set; }

    /// <summary>
    /// The host and override fields are nullable, so a value left unset stays null and can be told
    /// apart from false or empty.
    /// </summary>
    public bool? HostIsInstalled { get; set; }
    public bool? HostIsEnabled { get; set; }
    public bool? HostIsVerified { get; set; }
    public bool? HostIsActive { get; set; }
    public string? HostStatus { get; set; }
    public string? HostLifecycleState { get; set; }
    public string? HostFailureReason { get; set; }
    public bool? DisableOverrideApplied { get; set; }
    public string? OverrideSource { get; set; }
    public DateTimeOffset? OverrideUpdatedAtUtc { get; set; }
}

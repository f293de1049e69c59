/*
 * Describes one agent CLI's latest monitoring check as a MessagePack-serializable SignalR payload.
 * The constructor stamps a fixed versioned event type. Each property is written under its
 * camelCase string key. Members with the C# required modifier must be set in an object
 * initializer, while nullable ones stay null when the check supplies no such value.
 */
using System.ComponentModel.DataAnnotations;
using MessagePack;
using KeyAttribute = MessagePack.KeyAttribute;

namespace CalsaBex.Models;

[MessagePackObject]
public sealed class AgentCliMonitoringSnapshotUpdatedDto : SignalRDtoBase
{
    [Required]
    [Key("cliId")]
    public required string CliId { get; set; }

    [Required]
    [Key("displayName")]
    public required string DisplayName { get; set; }

    [Key("providerType")]
    public AIProviderType? ProviderType { get; set; }

    /// <summary>
    /// [Required] cannot catch an unset int or bool, because their default of 0 or false is never
    /// null; the required modifier is what forces callers to supply a value.
    /// </summary>
    [Required]
    [Key("displayOrder")]
    public required int DisplayOrder { get; set; }

    [Required]
    [Key("status")]
    public required string Status { get; set; }

    [Key("responseTimeMs")]
    public long? ResponseTimeMs { get; set; }

    [Required]
    [Key("lastCheckTime")]
    public required DateTime LastCheckTime { get; set; }

    [Key("error")]
    public string? Error { get; set; }

    [Key("version")]
    public string? Version { get; set; }

    [Key("resolvedExecutablePath")]
    public string? ResolvedExecutablePath { get; set; }

    [Key("validationMode")]
    public string? ValidationMode { get; set; }

    [Key("checkedModel")]
    public string? CheckedModel { get; set; }

    [Key("validationPassed")]
    public bool? ValidationPassed { get; set; }

    [Key("expectedResponse")]
    public string? ExpectedResponse { get; set; }

    [Key("actualResponse")]
    public string? ActualResponse { get; set; }

    [Key("normalizedResponse")]
    public string? NormalizedResponse { get; set; }

    [Required]
    [Key("isProbeRunning")]
    public required bool IsProbeRunning { get; set; }

    [Required]
    [Key("isStale")]
    public required bool IsStale { get; set; }

    [Required]
    [Key("isRecovered")]
    public required bool IsRecovered { get; set; }

    [Required]
    [Key("snapshotVersion")]
    public required long SnapshotVersion { get; set; }

    [Key("probeStartedAtUtc")]
    public DateTime? ProbeStartedAtUtc { get; set; }

    [Key("probeFinishedAtUtc")]
    public DateTime? ProbeFinishedAtUtc { get; set; }

    [Key("probeReason")]
    public string? ProbeReason { get; set; }

    public AgentCliMonitoringSnapshotUpdatedDto()
    {
        // Renaming this event string or any Key string changes what is written to the wire.
        Type = "agent.cli.monitoring.snapshot.updated.v1";
        Target = null;
    }
}

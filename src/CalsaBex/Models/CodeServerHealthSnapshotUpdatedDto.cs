/*
 * A SignalR push carrying a snapshot of the code server's health probe: status, timings, version,
 * executable path and probe flags. Each member has a MessagePack string key, and these names are
 * what appear on the wire. Status must be set in object initializers and is also checked by
 * data-annotation validation.
 */
using System.ComponentModel.DataAnnotations;
using MessagePack;
using KeyAttribute = MessagePack.KeyAttribute;

namespace CalsaBex.Models;

/// <summary>
/// Health-check state of the code server, pushed to every client.
/// </summary>
[MessagePackObject]
public sealed class CodeServerHealthSnapshotUpdatedDto : SignalRDtoBase
{
    [Required]
    [Key("status")]
    public required string Status { get; set; }

    [Key("lastCheckTime")]
    public DateTime? LastCheckTime { get; set; }

    [Key("responseTimeMs")]
    public long? ResponseTimeMs { get; set; }

    [Key("error")]
    public string? Error { get; set; }

    [Key("version")]
    public string? Version { get; set; }

    [Key("resolvedExecutablePath")]
    public string? ResolvedExecutablePath { get; set; }

    [Key("validationMode")]
    public string? ValidationMode { get; set; }

    [Key("isProbeRunning")]
    public bool IsProbeRunning { get; set; }

    [Key("isStale")]
    public bool IsStale { get; set; }

    [Key("isRecovered")]
    public bool IsRecovered { get; set; }

    [Key("snapshotVersion")]
    public long SnapshotVersion { get; set; }

    [Key("probeStartedAtUtc")]
    public DateTime? ProbeStartedAtUtc { get; set; }

    [Key("probeFinishedAtUtc")]
    public DateTime? ProbeFinishedAtUtc { get; set; }

    [Key("probeReason")]
    public string? ProbeReason { get; set; }

    /// <summary>
    /// BaseUrl and StatusMessage default to empty strings rather than null, unlike the other
    /// optional strings.
    /// </summary>
    [Key("baseUrl")]
    public string BaseUrl { get; set; } = string.Empty;

    [Key("statusMessage")]
    public string StatusMessage { get; set; } = string.Empty;

    public CodeServerHealthSnapshotUpdatedDto()
    {
        // The type string is set in the constructor, so every instance starts with it, including
        // one a deserializer creates; the v1 suffix is part of the value.
        Type = "code.server.health.snapshot.updated.v1";
    }
}

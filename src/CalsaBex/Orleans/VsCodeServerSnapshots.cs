/*
 * Orleans-serialized snapshots of VS Code server runtime state and settings. The runtime snapshot
 * reports status, active capabilities, host and ports, base URL, auth mode, secret presence and
 * the last attempt and error. The settings snapshot holds enablement, language and the server
 * connection and secret settings.
 */
using Orleans;

namespace CalsaBex.Orleans;

/// <summary>
/// Field Ids are not contiguous; each Id, not field order, identifies a value when serialized, so a
/// new field needs an Id not used in this class.
/// </summary>
[GenerateSerializer]
[Alias("PCode.Orleans.VsCodeServerRuntimeSnapshot")]
public sealed class VsCodeServerRuntimeSnapshot
{
    [Id(0)]
    public VsCodeServerRuntimeStatusKind Status { get; set; } = VsCodeServerRuntimeStatusKind.Missing;

    [Id(4)]
    public string[] ActiveCapabilities { get; set; } = [];

    [Id(5)]
    public string? Host { get; set; }

    [Id(6)]
    public int? ConfiguredPort { get; set; }

    /// <summary>
    /// ConfiguredPort and EffectivePort are kept separately and both may be null.
    /// </summary>
    [Id(7)]
    public int? EffectivePort { get; set; }

    [Id(8)]
    public string? BaseUrl { get; set; }

    [Id(9)]
    public string? AuthMode { get; set; }

    [Id(10)]
    public string? Source { get; set; }

    [Id(11)]
    public bool SourceLocked { get; set; }

    [Id(12)]
    public bool HasSecret { get; set; }

    [Id(13)]
    public string? SecretSource { get; set; }

    [Id(17)]
    public DateTimeOffset? LastAttemptedAtUtc { get; set; }

    [Id(19)]
    public string? LastError { get; set; }

    [Id(20)]
    public string? StatusMessage { get; set; }
}

[GenerateSerializer]
[Alias("PCode.Orleans.VsCodeServerSettingsSnapshot")]
public sealed class VsCodeServerSettingsSnapshot
{
    [Id(0)]
    public bool? Enabled { get; set; }

    [Id(1)]
    public string? Language { get; set; }

    [Id(6)]
    public string? CodeServerHost { get; set; }

    [Id(7)]
    public int? CodeServerPort { get; set; }

    [Id(8)]
    public string? CodeServerAuthMode { get; set; }

    [Id(9)]
    public string? CodeServerSecret { get; set; }

    [Id(10)]
    public bool CodeServerHasSecret { get; set; }

    [Id(11)]
    public string? CodeServerSecretSource { get; set; }

    [Id(12)]
    public string? CodeServerSource { get; set; }

    [Id(13)]
    public bool CodeServerSourceLocked { get; set; }

    [Id(14)]
    public DateTimeOffset? UpdatedAtUtc { get; set; }
}

/*
 * Plain data holders with no behavior: the resolved settings are init-only, the launch context is
 * mutable, and both default the implementation to "code-server" and the source to "persisted".
 */
namespace CalsaBex.DomainServices;

public sealed class VsCodeServerLaunchContext
{
    public string ImplementationId { get; set; } = "code-server";
    public string StatusMessage { get; set; } = string.Empty;
    public string Host { get; set; } = string.Empty;
    /// <summary>
    /// ConfiguredPort and EffectivePort are independent and both start at 0; nothing here keeps
    /// them equal.
    /// </summary>
    public int ConfiguredPort { get; set; }
    public int EffectivePort { get; set; }
    public string BaseUrl { get; set; } = string.Empty;
    public string? ConnectionToken { get; set; }
    public string? AuthMode { get; set; }
    public string Source { get; set; } = "persisted";
    public bool SourceLocked { get; set; }
    public string[] ActiveCapabilities { get; set; } = Array.Empty<string>();
    public bool HasSecret { get; set; }
    public string? SecretSource { get; set; }
    public string? InstanceId { get; set; }
    public DateTimeOffset? ExpiresAtUtc { get; set; }
}

public sealed class VsCodeServerImplementationResolvedSettings
{
    public string ImplementationId { get; init; } = "code-server";
    public string Host { get; init; } = string.Empty;
    public int Port { get; init; }
    public string? AuthMode { get; init; }
    public string? Secret { get; init; }
    public string Source { get; init; } = "persisted";
    /// <summary>
    /// HasSecret is stored apart from Secret rather than computed from it, so the two can disagree.
    /// </summary>
    public bool HasSecret { get; init; }
    public string? SecretSource { get; init; }
    public bool SourceLocked { get; init; }
}

public sealed class VsCodeServerResolvedSettings
{
    public bool Enabled { get; init; }
    public string Language { get; init; } = "follow";
    /// <summary>
    /// Starts as a fresh instance, so it is never null unless null is assigned.
    /// </summary>
    public VsCodeServerImplementationResolvedSettings CodeServer { get; init; } = new();
}

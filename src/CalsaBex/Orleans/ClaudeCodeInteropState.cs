using Orleans;
using CalsaBex.Models;

namespace CalsaBex.Orleans;

/// <summary>
/// Orleans Grain state for Claude Code interoperability.
/// Stores interop session metadata and project locator information.
/// </summary>
[GenerateSerializer]
[Alias("PCode.Orleans.State.ClaudeCodeInteropState")]
public class ClaudeCodeInteropState
{
    /// <summary>
    /// The cession identifier.
    /// </summary>
    [Id(0)]
    public CessionId CessionId { get; set; }

    /// <summary>
    /// The session identifier.
    /// </summary>
    [Id(3)]
    public SessionId? SessionId { get; set; }

    /// <summary>
    /// The project identifier that this interop session belongs to.
    /// </summary>
    [Id(1)]
    public ProjectId ProjectId { get; set; }

    /// <summary>
    /// The working directory for this interop session.
    /// </summary>
    [Id(2)]
    public string WorkingDirectory { get; set; } = string.Empty;

    /// <summary>
    /// The timestamp when the interop session was created.
    /// </summary>
    [Id(4)]
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;

    /// <summary>
    /// The last activity timestamp for this interop session.
    /// Updated on session resume and message operations.
    /// </summary>
    [Id(5)]
    public DateTime LastActivityAt { get; set; } = DateTime.UtcNow;

    /// <summary>
    /// Claude provider session id returned by the SDK during interactive execution.
    /// </summary>
    [Id(6)]
    public string? ProviderSessionId { get; set; }

    /// <summary>
    /// Captured native-provider message count observed by detached background updates.
    /// Foreground stream bookkeeping skips updates where this value has not changed.
    /// </summary>
    [Id(8)]
    public long MessageCount { get; set; }
}

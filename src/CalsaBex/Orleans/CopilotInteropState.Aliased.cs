using Orleans;
using CalsaBex.Models;

namespace CalsaBex.Orleans;

/// <summary>
/// Orleans Grain state for Copilot interoperability.
/// Stores interop session metadata and project locator information.
/// </summary>
[GenerateSerializer]
[Alias("PCode.Orleans.State.CopilotInteropState")]
public class CopilotInteropState
{
    /// <summary>
    /// The cession identifier.
    /// </summary>
    [Id(0)]
    public CessionId CessionId { get; set; }

    /// <summary>
    /// The session identifier.
    /// </summary>
    [Id(1)]
    public SessionId? SessionId { get; set; }

    /// <summary>
    /// The project identifier that this interop session belongs to.
    /// </summary>
    [Id(2)]
    public ProjectId ProjectId { get; set; }

    /// <summary>
    /// The working directory for this interop session.
    /// </summary>
    [Id(3)]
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
    /// Captured native-provider message count observed by detached background updates.
    /// Foreground stream bookkeeping skips updates where this value has not changed.
    /// </summary>
    [Id(6)]
    public long MessageCount { get; set; }

    /// <summary>
    /// Provider session identifier extracted from the latest completed native assistant message.
    /// </summary>
    [Id(7)]
    public string? ProviderSessionId { get; set; }
}

using System;
using Orleans;
using Orleans.Serialization;
using CalsaBex.Models;

namespace CalsaBex.Orleans;

/// <summary>
/// Grain state for Copilot interop tracking. Small metadata only — no file contents.
/// </summary>
[GenerateSerializer]
public class CopilotInteropState
{
    /// <summary>
    /// Identity of this interop session.
    /// </summary>
    [Id(0)]
    public CessionId CessionId { get; set; } = default!;

    /// <summary>
    /// Multi-provider session id (optional).
    /// </summary>
    [Id(1)]
    public SessionId? SessionId { get; set; }

    /// <summary>
    /// Optional project scope.
    /// </summary>
    [Id(2)]
    public ProjectId? ProjectId { get; set; }

    /// <summary>
    /// Working directory for the agent (project root or cwd).
    /// </summary>
    [Id(3)]
    public string? WorkingDirectory { get; set; }

    /// <summary>
    /// When the interop session grain was first created.
    /// </summary>
    [Id(4)]
    public DateTime CreatedAt { get; set; }

    /// <summary>
    /// Last activity timestamp (chat/file op).
    /// </summary>
    [Id(5)]
    public DateTime LastActivityAt { get; set; }

    /// <summary>
    /// Number of chat messages sent through this interop session.
    /// </summary>
    [Id(6)]
    public long MessageCount { get; set; }

    /// <summary>
    /// Provider session id.
    /// </summary>
    [Id(7)]
    public string? ProviderSessionId { get; set; }
}

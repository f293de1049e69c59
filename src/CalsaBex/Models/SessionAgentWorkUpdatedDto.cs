using System.ComponentModel.DataAnnotations;
using MessagePack;
using KeyAttribute = MessagePack.KeyAttribute;
using Orleans;

namespace CalsaBex.Models;

/// <summary>
/// Broadcast when the list of currently "active agent work" items for a
/// session changes (a sub-agent task starts, transitions, or finishes).
/// Routed to the <c>session:{sessionId}</c> room only; idle sessions
/// produce zero traffic.
///
/// Snapshot semantics: each broadcast carries the full current list of
/// active items. Clients replace their per-session array with the new
/// snapshot — no apply/diff logic is required. Empty arrays are
/// emitted exactly once when the last item completes to signal "no
/// active agents".
///
/// Revision is monotonic per session. Clients ignore frames with a
/// revision lower than the last applied one to drop late-arriving
/// out-of-order frames after a reconnect replay.
/// </summary>
[GenerateSerializer]
[MessagePackObject]
public sealed class SessionAgentWorkUpdatedDto : SignalRDtoBase
{
    /// <summary>
    /// Private so Target is always set through Create to the session room.
    /// </summary>
    private SessionAgentWorkUpdatedDto()
    {
        Type = "session.agent.work.updated.v1";
    }

    [Id(0)]
    [Key("sessionId")]
    [Required]
    public required string SessionId { get; set; }

    [Id(1)]
    [Key("runId")]
    [Required]
    public required string RunId { get; set; }

    /// <summary>
    /// Monotonic per session; clients drop frames whose revision is lower than the last applied, so
    /// a producer that resets it would have its frames ignored.
    /// </summary>
    [Id(2)]
    [Key("revision")]
    [Required]
    public required long Revision { get; set; }

    [Id(3)]
    [Key("provider")]
    [Required]
    public required string Provider { get; set; }

    /// <summary>
    /// Full snapshot of active items; clients replace their array, so omitting an item removes it
    /// client-side. An empty list means no active agents.
    /// </summary>
    [Id(4)]
    [Key("items")]
    [Required]
    public required List<SessionAgentWorkItemDto> Items { get; set; } = [];

    public static SessionAgentWorkUpdatedDto Create(
        string sessionId,
        string runId,
        long revision,
        string provider,
        List<SessionAgentWorkItemDto> items) =>
        new()
        {
            SessionId = sessionId,
            RunId = runId,
            Revision = revision,
            Provider = provider,
            Items = items,
            Target = $"session:{sessionId}",
        };
}

/// <summary>
/// One in-flight unit of agent work within a session. Mirrors the
/// session's active run: top-level runs (main agent / scheduler) plus
/// any nested sub-agent / task / background activity emitted by the
/// provider during that run.
///
/// <para>
/// Field meaning varies with the provider — the wire shape
/// stays the same. <c>OpenRouter</c> reports nested rows via
/// <c>agent.subtask.started</c> / <c>task_state</c> events; <c>AgentSdk</c>
/// reports rows from the CLI's <c>SDKTaskStartedMessage</c> /
/// <c>SDKTaskProgressMessage</c> / <c>SDKTaskNotificationMessage</c>
/// stream.
/// </para>
///
/// <para>
/// <see cref="Id"/> is the provider-supplied task id (Vercel
/// <c>SubtaskStartedMetadata.taskId</c> or the SDK CLI's
/// <c>task_id</c>). Clients key UI rows on this — re-emitting the
/// same id updates the existing row instead of duplicating.
/// </para>
///
/// <para>
/// Kind values today: <c>"task"</c> (a sub-agent spawned via the
/// Task tool), <c>"local_agent"</c> (a single subtask agent),
/// <c>"in_process_teammate"</c>, <c>"backgrounded_command"</c> (e.g.
/// <c>Bash</c> with <c>run_in_background</c>), <c>"local_workflow"</c>,
/// <c>"monitor_mcp"</c>. Unknown values render with a generic
/// "Agent" label.
/// </para>
///
/// <para>
/// Status values: <c>"running"</c>, <c>"completed"</c>, <c>"failed"</c>,
/// <c>"stopped"</c>, <c>"paused"</c>, <c>"killed"</c>. Most rows live while
/// <c>running</c>; the remaining values are terminal and retained on the
/// wire for the post-wire-through UI work (counter chip + agent-tree).
/// </para>
/// </summary>
[GenerateSerializer]
[MessagePackObject]
public sealed class SessionAgentWorkItemDto
{
    /// <summary>
    /// Clients key rows on this id; reusing it updates a row, a new id adds one.
    /// </summary>
    [Id(0)]
    [Key("id")]
    [Required]
    public required string Id { get; set; }

    /// <summary>
    /// Free-form string; unrecognised kinds still render, with a generic label.
    /// </summary>
    [Id(1)]
    [Key("kind")]
    [Required]
    public required string Kind { get; set; }

    /// <summary>
    /// Null for top-level runs (main agent / scheduler). Set to
    /// <see cref="Id"/> of the parent for nested sub-agent / background
    /// rows so clients can group children under their spawning
    /// task. UI may choose to render parented rows in a sub-tree;
    /// today's chip surface just dedupes by id and renders flat.
    /// </summary>
    [Id(2)]
    [Key("parentId")]
    public string? ParentId { get; set; }

    /// <summary>
    /// Only "running" is live; other values are terminal.
    /// </summary>
    [Id(3)]
    [Key("status")]
    [Required]
    public required string Status { get; set; }

    [Id(4)]
    [Key("title")]
    [Required]
    public required string Title { get; set; }

    [Id(5)]
    [Key("detail")]
    public string? Detail { get; set; }

    [Id(6)]
    [Key("startedAt")]
    [Required]
    public required DateTimeOffset StartedAt { get; set; }

    /// <summary>
    /// Null while the item is still running.
    /// </summary>
    [Id(7)]
    [Key("endedAt")]
    public DateTimeOffset? EndedAt { get; set; }

    [Id(8)]
    [Key("deadlineAt")]
    public DateTimeOffset? DeadlineAt { get; set; }

    [Id(9)]
    [Key("summary")]
    public string? Summary { get; set; }

    /// <summary>
    /// Null when the provider reports no counters at all; otherwise each field may still be null.
    /// </summary>
    [Id(10)]
    [Key("usage")]
    public SessionAgentWorkUsageDto? Usage { get; set; }

    [Id(11)]
    [Key("toolUseId")]
    public string? ToolUseId { get; set; }

    /// <summary>
    /// True for sub-agents, teammates, and background
    /// processes that must keep their parent run alive past the LLM's
    /// completion. Run-level rows are always <c>true</c>. Top-level
    /// <c>local_bash</c> rows are <c>false</c> (they live only as long
    /// as the tool call returns, which is already covered by the
    /// active run).
    /// </summary>
    [Id(12)]
    [Key("blocksCompletion")]
    [Required]
    public required bool BlocksCompletion { get; set; }
}

/// <summary>
/// Optional resource counters attached to a work item. Each field
/// is independently nullable because providers fill in different
/// subsets — the OpenRouter Vercel SDK populates
/// <c>totalTokens</c> + <c>toolUses</c> on <c>completed</c>/<c>failed</c>
/// but not always <c>durationMs</c>; the AgentSdk encodes
/// <c>SDKTaskUsage</c> first-class. Client renders only the
/// non-null fields.
/// </summary>
[GenerateSerializer]
[MessagePackObject]
public sealed class SessionAgentWorkUsageDto
{
    [Id(0)]
    [Key("totalTokens")]
    public long? TotalTokens { get; set; }

    [Id(1)]
    [Key("toolUses")]
    public int? ToolUses { get; set; }

    [Id(2)]
    [Key("durationMs")]
    public long? DurationMs { get; set; }
}

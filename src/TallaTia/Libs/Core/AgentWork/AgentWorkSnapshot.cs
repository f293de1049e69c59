namespace TallaTia.Libs.Core.AgentWork;

/// <summary>
/// The state of the work an agent CLI has in flight (sub-agents, background tasks, tool runs) at one moment.
/// <see cref="Sequence"/> grows with each snapshot of one run, so a later snapshot replaces an earlier one.
/// </summary>
public sealed record AgentWorkSnapshot(long Sequence, IReadOnlyList<AgentWorkItem> Items);

/// <summary>One unit of agent work; <see cref="ParentId"/> nests it under another item.</summary>
public sealed record AgentWorkItem
{
    public required string Id { get; init; }

    public required string Kind { get; init; }

    public string? ParentId { get; init; }

    public required string Status { get; init; }

    public required string Title { get; init; }

    public string? Detail { get; init; }

    public DateTimeOffset StartedAt { get; init; }

    public DateTimeOffset? EndedAt { get; init; }

    public DateTimeOffset? DeadlineAt { get; init; }

    public string? Summary { get; init; }

    public AgentWorkUsage? Usage { get; init; }

    /// <summary>The tool call that started this work, when there is one.</summary>
    public string? ToolUseId { get; init; }

    /// <summary>Whether the run may not be reported complete while this item is still running.</summary>
    public bool BlocksCompletion { get; init; }
}

/// <summary>Reported usage; a null field was not reported, which is not the same as zero.</summary>
public sealed record AgentWorkUsage(long? TotalTokens, int? ToolUses, long? DurationMs);

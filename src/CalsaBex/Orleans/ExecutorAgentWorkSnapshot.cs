/*
 * Carries an agent work snapshot from TallaTia.Libs.Core.AgentWork across Orleans as serializable
 * DTOs. The mapper copies the library snapshot's sequence and items, in order, into these types.
 * It also stamps the result with a caller-supplied provider string that the library snapshot does
 * not carry. Items form a tree through ParentId and hold status, timing and optional usage
 * figures. Clone copies a single item without sharing its usage object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TallaTia.Libs.Core.AgentWork;

namespace CalsaBex.Orleans;

[Alias("PCode.Orleans.Dto.ExecutorAgentWorkSnapshot")]
[GenerateSerializer]
public sealed class ExecutorAgentWorkSnapshot
{
    [Id(0)]
    public string Provider { get; set; } = string.Empty;

    [Id(1)]
    public long Sequence { get; set; }

    [Id(2)]
    public List<ExecutorAgentWorkItem> Items { get; set; } = [];
}

[Alias("PCode.Orleans.Dto.ExecutorAgentWorkItem")]
[GenerateSerializer]
public sealed class ExecutorAgentWorkItem
{
    [Id(0)]
    public string Id { get; set; } = string.Empty;

    [Id(1)]
    public string Kind { get; set; } = string.Empty;

    [Id(2)]
    public string? ParentId { get; set; }

    [Id(3)]
    public string Status { get; set; } = string.Empty;

    [Id(4)]
    public string Title { get; set; } = string.Empty;

    [Id(5)]
    public string? Detail { get; set; }

    [Id(6)]
    public DateTimeOffset StartedAt { get; set; }

    [Id(7)]
    public DateTimeOffset? EndedAt { get; set; }

    [Id(8)]
    public DateTimeOffset? DeadlineAt { get; set; }

    [Id(9)]
    public string? Summary { get; set; }

    [Id(10)]
    public ExecutorAgentWorkUsage? Usage { get; set; }

    [Id(11)]
    public string? ToolUseId { get; set; }

    [Id(12)]
    public bool BlocksCompletion { get; set; }

    /// <summary>
    /// MemberwiseClone copies every field shallowly. Strings are immutable and the date members are
    /// values, so only Usage, a mutable object, needs rebuilding; this keeps edits to the clone's
    /// usage from reaching the original.
    /// </summary>
    public ExecutorAgentWorkItem Clone()
    {
        var clone = (ExecutorAgentWorkItem)MemberwiseClone();
        clone.Usage = Usage is null
            ? null
            : new ExecutorAgentWorkUsage
            {
                TotalTokens = Usage.TotalTokens,
                ToolUses = Usage.ToolUses,
                DurationMs = Usage.DurationMs
            };

        return clone;
    }
}

[Alias("PCode.Orleans.Dto.ExecutorAgentWorkUsage")]
[GenerateSerializer]
public sealed class ExecutorAgentWorkUsage
{
    [Id(0)]
    public long? TotalTokens { get; set; }

    [Id(1)]
    public int? ToolUses { get; set; }

    [Id(2)]
    public long? DurationMs { get; set; }
}

public static class ExecutorAgentWorkSnapshotMapper
{
    /// <summary>
    /// Only the snapshot is checked for null; provider is stored exactly as passed.
    /// </summary>
    public static ExecutorAgentWorkSnapshot FromLibs(AgentWorkSnapshot snapshot, string provider)
    {
        ArgumentNullException.ThrowIfNull(snapshot);

        return new ExecutorAgentWorkSnapshot
        {
            Provider = provider,
            Sequence = snapshot.Sequence,
            Items = snapshot.Items.Select(ToPayload).ToList()
        };
    }

    /// <summary>
    /// Builds a fresh usage object rather than referencing the library's, and keeps a missing usage
    /// as null.
    /// </summary>
    private static ExecutorAgentWorkItem ToPayload(AgentWorkItem item)
    {
        return new ExecutorAgentWorkItem
        {
            Id = item.Id,
            Kind = item.Kind,
            ParentId = item.ParentId,
            Status = item.Status,
            Title = item.Title,
            Detail = item.Detail,
            StartedAt = item.StartedAt,
            EndedAt = item.EndedAt,
            DeadlineAt = item.DeadlineAt,
            Summary = item.Summary,
            Usage = item.Usage is null
                ? null
                : new ExecutorAgentWorkUsage
                {
                    TotalTokens = item.Usage.TotalTokens,
                    ToolUses = item.Usage.ToolUses,
                    DurationMs = item.Usage.DurationMs
                },
            ToolUseId = item.ToolUseId,
            BlocksCompletion = item.BlocksCompletion
        };
    }
}

/*
 * Assigns each tool call a group id and a position within that group. A group stays open until a
 * boundary closes it: an explicit segment start, a change of response segment id, or
 * ObserveBoundary. The next new tool call after a boundary then opens a fresh group at index 0. A
 * call id seen before returns its first metadata unchanged. Subagent calls are tracked separately
 * through ForSource, one tracker per trimmed parent tool use id.
 */
using Orleans;
using OrleansConcurrency = Orleans.Concurrency;
using System.Text.Json;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using CalsaBex.Models;
using CalsaBex.Orleans.Models;

namespace CalsaBex.Orleans;

internal sealed class ExecutorToolWindowTracker
{
    private readonly Dictionary<string, ExecutorToolWindowTracker> _subagentTrackers =
        new(StringComparer.Ordinal);
    /// <summary>
    /// Metadata recorded per tool call id. Entries are never removed here, so a repeated id keeps
    /// its original group and index.
    /// </summary>
    private readonly Dictionary<string, ToolWindowMetadata> _toolWindowsByCallId =
        new(StringComparer.Ordinal);
    /// <summary>
    /// Null means no group is open. A group is created on demand by the next new tool call.
    /// </summary>
    private string? _activeToolGroupId;
    private int _nextToolGroupItemIndex;
    /// <summary>
    /// Last non-blank segment id seen. Blank ids leave it unchanged.
    /// </summary>
    private string? _lastResponseSegmentId;

    public ExecutorToolWindowTracker ForSource(string? parentToolUseId)
    {
        if (string.IsNullOrWhiteSpace(parentToolUseId))
        {
            return this;
        }

        var normalizedParentToolUseId = parentToolUseId.Trim();
        if (!_subagentTrackers.TryGetValue(normalizedParentToolUseId, out var subagentTracker))
        {
            subagentTracker = new ExecutorToolWindowTracker();
            _subagentTrackers.Add(normalizedParentToolUseId, subagentTracker);
        }

        return subagentTracker;
    }

    public ToolWindowMetadata Resolve(ExecutorResponse response, string toolId)
    {
        // Boundary checks run even for a known call id, so a repeated id can still close the group
        // for calls that come after it.
        ResetOnExplicitResponseBoundary(response);

        if (_toolWindowsByCallId.TryGetValue(toolId, out var existingToolWindow))
        {
            UpdateLastResponseSegment(response);
            return existingToolWindow;
        }

        EnsureActiveToolGroup();
        // For example, three new calls in one group get indexes 0, 1 and 2.
        var metadata = new ToolWindowMetadata(_activeToolGroupId!, _nextToolGroupItemIndex++);
        _toolWindowsByCallId[toolId] = metadata;
        UpdateLastResponseSegment(response);
        return metadata;
    }

    /// <summary>
    /// A non-tool response closes the current group, so tool calls on either side of it land in
    /// different groups.
    /// </summary>
    public void ObserveBoundary(ExecutorResponse response)
    {
        ResetOnExplicitResponseBoundary(response);
        ResetActiveToolGroup();
        UpdateLastResponseSegment(response);
    }

    private void EnsureActiveToolGroup()
    {
        if (!string.IsNullOrWhiteSpace(_activeToolGroupId))
        {
            return;
        }

        // The "N" format gives 32 hex digits without hyphens.
        _activeToolGroupId = $"tool-group-{Guid.NewGuid():N}";
        _nextToolGroupItemIndex = 0;
    }

    private void ResetOnExplicitResponseBoundary(ExecutorResponse response)
    {
        if (response.StartsResponseSegment)
        {
            ResetActiveToolGroup();
            return;
        }

        // The ids are compared only when both are present, so a missing id on either side keeps
        // the current group open.
        if (!string.IsNullOrWhiteSpace(response.ResponseSegmentId) &&
            !string.IsNullOrWhiteSpace(_lastResponseSegmentId) &&
            !string.Equals(response.ResponseSegmentId, _lastResponseSegmentId, StringComparison.Ordinal))
        {
            ResetActiveToolGroup();
        }
    }

    private void ResetActiveToolGroup()
    {
        _activeToolGroupId = null;
        _nextToolGroupItemIndex = 0;
    }

    private void UpdateLastResponseSegment(ExecutorResponse response)
    {
        if (!string.IsNullOrWhiteSpace(response.ResponseSegmentId))
        {
            _lastResponseSegmentId = response.ResponseSegmentId;
        }
    }
}

internal readonly record struct ToolWindowMetadata(
    string GroupId,
    int ItemIndex);

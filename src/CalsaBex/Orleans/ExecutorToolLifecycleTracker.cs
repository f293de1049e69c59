using System.Diagnostics.CodeAnalysis;
using CalsaBex.ClaudeHelper.AI.Models;

namespace CalsaBex.Orleans;

/// <summary>
/// 跟踪同一个 tool-call ID 的 started、completed、failed 生命周期状态。
/// </summary>
public sealed class ExecutorToolLifecycleTracker
{
    private readonly Dictionary<string, ExecutorToolLifecycleStatus> _statusByToolCallId;
    private readonly ExecutorToolRepeatedRunningPolicy _repeatedRunningPolicy;

    public ExecutorToolLifecycleTracker(ExecutorToolRepeatedRunningPolicy repeatedRunningPolicy)
    {
        _statusByToolCallId = new Dictionary<string, ExecutorToolLifecycleStatus>(StringComparer.Ordinal);
        _repeatedRunningPolicy = repeatedRunningPolicy;
    }

    [SuppressMessage("Compatibility", "MEAI035:AIToolCallLifecycleStatus is experimental in this compatibility-adapter convergence wave", Justification = "Compatibility adapters must handle the experimental lifecycle field until all reviewed providers expose only completed/failed tool call deltas.")]
    public ExecutorToolLifecycleStatus ResolveStatus(AIToolCallLifecycleStatus? sourceStatus)
    {
        // Null and any unrecognised status map to Running, so unknown lifecycle values are treated
        // as in progress.
        return sourceStatus switch
        {
            AIToolCallLifecycleStatus.Completed => ExecutorToolLifecycleStatus.Completed,
            AIToolCallLifecycleStatus.Failed => ExecutorToolLifecycleStatus.Failed,
            _ => ExecutorToolLifecycleStatus.Running
        };
    }

    public bool CanApply(string? toolCallId, ExecutorToolLifecycleStatus nextStatus)
    {
        // Calls without an ID cannot be tracked and are always allowed through.
        if (string.IsNullOrWhiteSpace(toolCallId))
        {
            return true;
        }

        if (!_statusByToolCallId.TryGetValue(toolCallId, out var currentStatus))
        {
            return true;
        }

        // Accept lets a running call repeat Running, but nothing is applied after it reaches
        // Completed or Failed.
        if (_repeatedRunningPolicy == ExecutorToolRepeatedRunningPolicy.Accept)
        {
            if (currentStatus is ExecutorToolLifecycleStatus.Completed or ExecutorToolLifecycleStatus.Failed)
            {
                return false;
            }

            return nextStatus is ExecutorToolLifecycleStatus.Running
                or ExecutorToolLifecycleStatus.Completed
                or ExecutorToolLifecycleStatus.Failed;
        }

        // Under Drop, repeated identical states are dropped and only a transition out of
        // Running is allowed, so Completed to Failed is rejected.
        if (currentStatus == nextStatus)
        {
            return false;
        }

        return currentStatus == ExecutorToolLifecycleStatus.Running;
    }

    public void Update(string? toolCallId, ExecutorToolLifecycleStatus status)
    {
        // Calls without an ID are never recorded, matching CanApply which always accepts them.
        if (string.IsNullOrWhiteSpace(toolCallId))
        {
            return;
        }

        _statusByToolCallId[toolCallId] = status;
    }

    public void Reset()
    {
        _statusByToolCallId.Clear();
    }
}

/*
 * Tool call lifecycle states with implicit values 0, 1 and 2, so reordering members changes
 * serialized data.
 */
using Orleans;

namespace CalsaBex.Orleans;

/// <summary>
/// ツール呼び出しのライフサイクル状態。
/// </summary>
[GenerateSerializer]
public enum ExecutorToolLifecycleStatus
{
    Running,
    Completed,
    Failed
}

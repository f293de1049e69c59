/*
 * Carries one agent-work snapshot, fixed at construction, as an "agent_work_snapshot" message with
 * a settable raw JSON string.
 */
using TallaTia.Libs.Core.AgentWork;

namespace CalsaBex.ClaudeHelper.Types;

public sealed class AgentWorkSnapshotMessage : IMessage
{
    public AgentWorkSnapshotMessage(AgentWorkSnapshot snapshot)
    {
        Snapshot = snapshot;
    }

    public string Type => "agent_work_snapshot";

    public string? RawJson { get; set; }

    public AgentWorkSnapshot Snapshot { get; }
}

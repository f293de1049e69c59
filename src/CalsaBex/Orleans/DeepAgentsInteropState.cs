/*
 * Orleans-serializable record for one DeepAgents interop session: cession, optional session and
 * project ids, a message counter, working directory, and UTC creation and last-activity times.
 */
using Orleans;
using CalsaBex.Models;

namespace CalsaBex.Orleans;

[GenerateSerializer]
[Alias("PCode.Orleans.State.DeepAgentsInteropState")]
public class DeepAgentsInteropState
{
    [Id(0)]
    public CessionId CessionId { get; set; }

    [Id(1)]
    public SessionId? SessionId { get; set; }

    [Id(2)]
    public ProjectId ProjectId { get; set; }

    /// <summary>
    /// Orleans matches fields by id 6, not by position, so that id must stay fixed.
    /// </summary>
    [Id(6)]
    public long MessageCount { get; set; }

    [Id(3)]
    public string WorkingDirectory { get; set; } = string.Empty;

    [Id(4)]
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;

    [Id(5)]
    public DateTime LastActivityAt { get; set; } = DateTime.UtcNow;
}

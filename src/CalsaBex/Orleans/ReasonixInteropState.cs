/*
 * Serializable Orleans state with a cession id, an optional session id, a project id, a working
 * directory, UTC creation and last-activity times that default to construction time, and a 64-bit
 * message counter.
 */
using Orleans;
using CalsaBex.Models;

namespace CalsaBex.Orleans;

[GenerateSerializer]
[Alias("PCode.Orleans.State.ReasonixInteropState")]
public class ReasonixInteropState
{
    [Id(0)] public CessionId CessionId { get; set; }
    [Id(1)] public SessionId? SessionId { get; set; }
    [Id(2)] public ProjectId ProjectId { get; set; }
    [Id(3)] public string WorkingDirectory { get; set; } = string.Empty;
    [Id(4)] public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
    [Id(5)] public DateTime LastActivityAt { get; set; } = DateTime.UtcNow;
    [Id(6)] public long MessageCount { get; set; }
}

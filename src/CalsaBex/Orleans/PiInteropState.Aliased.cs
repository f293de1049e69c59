/*
 * Orleans-serializable record for one Pi interop session: cession, session and project ids, a
 * message counter, a provider-side session id, working directory, and UTC creation and
 * last-activity times.
 */
using Orleans;
using CalsaBex.Models;

namespace CalsaBex.Orleans;

[GenerateSerializer]
[Alias("PCode.Orleans.State.PiInteropState")]
public class PiInteropState
{
    [Id(0)]
    public CessionId CessionId { get; set; }

    [Id(1)]
    public SessionId? SessionId { get; set; }

    [Id(2)]
    public ProjectId ProjectId { get; set; }

    [Id(6)]
    public long MessageCount { get; set; }

    /// <summary>
    /// Nullable, so a payload with no value under id 7 reads back as null.
    /// </summary>
    [Id(7)]
    public string? ProviderSessionId { get; set; }

    [Id(3)]
    public string WorkingDirectory { get; set; } = string.Empty;

    [Id(4)]
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;

    [Id(5)]
    public DateTime LastActivityAt { get; set; } = DateTime.UtcNow;
}

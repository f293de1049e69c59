/*
 * Serializable record of the latest OpenCode runtime lifecycle result, written and read through
 * the status store. The Id attributes fix each property's serialized slot, and the Alias fixes the
 * type's serialized name, so neither should be renumbered or renamed.
 */
using Orleans;

namespace CalsaBex.ClaudeHelper.AI.Providers;

[GenerateSerializer]
[Alias("PCode.ClaudeHelper.OpenCodeRuntimeStatusSnapshot")]
public class OpenCodeRuntimeStatusSnapshot
{
    [Id(0)]
    public OpenCodeRuntimeStatusKind Status { get; set; }

    [Id(1)]
    public DateTimeOffset? LastAttemptedAt { get; set; }

    [Id(2)]
    public DateTimeOffset? LastSucceededAt { get; set; }

    [Id(3)]
    public string? BaseUri { get; set; }

    [Id(4)]
    public string? ExecutionProfile { get; set; }

    [Id(5)]
    public bool OwnsRuntime { get; set; }

    [Id(6)]
    public string? WorkingDirectory { get; set; }

    [Id(7)]
    public string? LastError { get; set; }

    [Id(8)]
    public string? LifecycleStage { get; set; }
}

using Orleans;

namespace CalsaBex.Orleans;

/// <summary>
/// Orleans Streaming の event 型。1 つの stream に 2 種類の payload が流れるため、envelope で識別する。
/// Claude を default(= 0) にしてある。
/// </summary>
[GenerateSerializer]
public enum ExecutorStreamEnvelopeKind
{
    /// <summary>
    /// Because Claude is 0, an uninitialized envelope reads as Claude.
    /// </summary>
    Claude = 0,
    Executor = 1
}

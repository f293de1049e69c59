/*
 * One item of an executor stream that Orleans can serialize: Kind tags the item, two nullable
 * slots carry a ClaudeCodeResponse or an ExecutorResponse, and provider, model, platform and
 * message id travel with it.
 */
using Orleans;

namespace CalsaBex.Orleans;

[GenerateSerializer]
[Alias("PCode.Orleans.Dto.ExecutorStreamEnvelope")]
public sealed class ExecutorStreamEnvelope
{
    [Id(0)]
    public ExecutorStreamEnvelopeKind Kind { get; set; }

    [Id(1)]
    public ClaudeCodeResponse? ClaudeResponse { get; set; }

    [Id(2)]
    public ExecutorResponse? ExecutorResponse { get; set; }

    [Id(3)]
    public string ProviderName { get; set; } = string.Empty;

    [Id(4)]
    public string ModelName { get; set; } = string.Empty;

    [Id(5)]
    public string DebugPlatform { get; set; } = string.Empty;

    [Id(6)]
    public string? ExecutionMessageId { get; set; }
}

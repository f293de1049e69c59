using Orleans;

namespace CalsaBex.Orleans;

/// <summary>
/// Response wrapper for Codex execution.
/// </summary>
[GenerateSerializer]
[Alias("PCode.Orleans.Dto.CodexResponse")]
public class CodexResponse : ExecutorResponse
{
}

/*
 * Declares two empty ExecutorResponse subtypes, each with its own serialization alias, told apart
 * only by type.
 */
using Orleans;

namespace CalsaBex.Orleans;

[GenerateSerializer]
[Alias("PCode.Orleans.Dto.GeminiResponse")]
public class GeminiResponse : ExecutorResponse
{
}

[GenerateSerializer]
[Alias("PCode.Orleans.Dto.GitHubCopilotResponse")]
public class GitHubCopilotResponse : ExecutorResponse
{
}

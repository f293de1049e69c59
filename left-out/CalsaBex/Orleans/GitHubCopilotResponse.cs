namespace CalsaBex.Orleans;

/// <summary>
/// GitHub Copilot 执行器返回的结果
/// </summary>
[GenerateSerializer]
public class GitHubCopilotResponse : ExecutorResponse
{
}

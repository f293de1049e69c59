/*
 * Declares an Orleans grain addressed by an integer key whose single query call returns Copilot
 * responses as a cancellable asynchronous stream.
 */
using Orleans;
using CalsaBex.Application.Contracts;

namespace CalsaBex.Orleans;

public interface IGitHubCopilotGrain : IGrainWithIntegerKey
{
    /// <summary>
    /// 执行查询
    /// </summary>
    IAsyncEnumerable<GitHubCopilotResponse> QueryAsync(string prompt, string? workingDirectory, string? model, string? sessionId, Dictionary<string, string>? environmentVariables, CancellationToken cancellationToken = default);
}

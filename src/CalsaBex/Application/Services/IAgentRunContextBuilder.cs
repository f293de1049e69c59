/*
 * Builds, asynchronously, the run context for an agent from a session id and a working directory.
 */
using CalsaBex.ClaudeHelper.Utils;
using CalsaBex.Models;

namespace CalsaBex.Application.Services;

public interface IAgentRunContextBuilder
{
    Task<AgentRunContext> BuildAsync(
        SessionId sessionId,
        string workingDirectory,
        CancellationToken cancellationToken = default);
}

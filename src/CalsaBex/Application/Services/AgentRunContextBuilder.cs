using Microsoft.Extensions.Logging;
using CalsaBex.ClaudeHelper.Utils;
using CalsaBex.DomainServices;
using CalsaBex.Models;
using Volo.Abp.DependencyInjection;

namespace CalsaBex.Application.Services;

// Builds the Agent-run header context of a message-generation request by looking
// up the Session by its Id: that record names the project it belongs to, which in
// turn names the project path.
//
// Found  -> the session Id is relayed with the project's Id, Name and Path.
// Missed -> the Session is unknown, carries no project, or its project no longer
//           exists: only the session Id and the working directory (passed in
//           untouched) are relayed; the project values are left out.
//
// A store failure is treated exactly like a miss: the project variables quietly
// degrade to the null trio and a warning is logged.
public sealed class AgentRunContextBuilder : IAgentRunContextBuilder, ITransientDependency
{
    private readonly ISessionRepository _sessionRepository;
    private readonly IProjectRepository _projectRepository;
    private readonly ILogger<AgentRunContextBuilder> _logger;

    public AgentRunContextBuilder(
        ISessionRepository sessionRepository,
        IProjectRepository projectRepository,
        ILogger<AgentRunContextBuilder> logger)
    {
        _sessionRepository = sessionRepository;
        _projectRepository = projectRepository;
        _logger = logger;
    }

    public async Task<AgentRunContext> BuildAsync(
        SessionId sessionId,
        string? workingDirectory,
        CancellationToken cancellationToken = default)
    {
        // Relay-only: the raw value is forwarded untouched apart from turning
        // blank input into null.
        string? directory = string.IsNullOrWhiteSpace(workingDirectory) ? null : workingDirectory;

        // Without a usable session Id, neither repository is queried and only the directory is
        // relayed.
        if (!sessionId.HasUsableValue())
        {
            return new AgentRunContext(null, null, null, null, directory);
        }

        string sessionValue = sessionId!.Value;
        try
        {
            Session? session = await _sessionRepository.FindAsync(sessionId!, cancellationToken: cancellationToken);
            // A session with an empty ProjectId has no project, so the project lookup is skipped.
            if (session is null || session.ProjectId == ProjectId.Empty)
            {
                return new AgentRunContext(sessionValue, null, null, null, directory);
            }

            Project? project = await _projectRepository.FindAsync(session.ProjectId, cancellationToken: cancellationToken);
            if (project is null)
            {
                return new AgentRunContext(sessionValue, null, null, null, directory);
            }

            return new AgentRunContext(
                sessionValue,
                project.Id.Value.ToString(),
                project.Name,
                project.Path,
                directory);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // Only the exception type is logged, not the exception itself or its message.
            _logger.LogWarning(
                "Agent run context lookup failed ({ExceptionType}); the project variables are left out.",
                ex.GetType().Name);
            return new AgentRunContext(sessionValue, null, null, null, directory);
        }
    }
}

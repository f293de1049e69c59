/*
 * Resolves a session into a SessionDto for grain creation: it looks the session up by its
 * CessionId, then picks a working directory. It uses the session's own WorkingDirectory when that
 * is not empty, and otherwise falls back to the owning project's Path. A missing session or
 * project raises a BusinessException.
 */
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using CalsaBex.DomainServices;
using CalsaBex.Models;
using Volo.Abp;
using Volo.Abp.Domain.Services;

namespace CalsaBex.Orleans;

[AutoConstructor]
public partial class ClaudeCodeGrainDomainService : DomainService
{
    /// <summary>
    /// Queried with a predicate on CessionId, not by primary key.
    /// </summary>
    private readonly ISessionRepository _sessionRepository;
    private readonly IProjectRepository _projectRepository;

    public async Task<SessionDto> SessionGrainCreateAsync(CessionId sessionId)
    {
        var session = await _sessionRepository.FindAsync(x => x.CessionId == sessionId);

        if (session == null)
        {
            throw new BusinessException(
                "PCode.Session.NotFound",
                $"Session with ID '{sessionId.Value}' not found");
        }

        // 优先使用 session 自身的 WorkingDirectory,去查找对应的工作目录
        var workingDirectory = session.WorkingDirectory;

        // 如果 session 没有 WorkingDirectory,则使用项目路径作为兜底
        if (string.IsNullOrEmpty(workingDirectory))
        {
            // 查找对应的 Project
            var project = await _projectRepository.FindAsync(session.ProjectId);
            // Reached only when the session's WorkingDirectory is null or empty; the project is
            // fetched by the session's ProjectId.
            if (project == null)
            {
                throw new BusinessException(
                    "PCode.Project.NotFound",
                    $"Project with ID '{session.ProjectId.Value}' not found");
            }
            workingDirectory = project.Path;
            Logger.LogInformation(
                "fallback: Setting working directory for session {SessionId} to project path: {WorkingDirectory}",
                sessionId.Value,
                workingDirectory);
        }
        else
        {
            Logger.LogInformation(
                "found working directory for session {SessionId}: {WorkingDirectory}",
                sessionId.Value,
                workingDirectory);
        }
        // The DTO carries the session's Id, not the CessionId used for the lookup, plus whichever
        // directory was chosen above.
        return new SessionDto(session.Id, session.ProjectId, workingDirectory);
    }
}

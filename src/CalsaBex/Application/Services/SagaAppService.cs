/*
 * Serves a project's Saga summary and single Saga files by resolving the project's path from the
 * repository and handing it to SagaFileReader. Both methods keep the same order: the Saga ID is
 * checked first, an unknown project becomes PCode.Project.NotFound, and only file-system read
 * failures are logged and turned into PCode.Saga.ReadFailed. RemoteService(false) keeps ABP from
 * exposing the service as an automatic HTTP API.
 */
using Microsoft.Extensions.Logging;
using CalsaBex.Application.Contracts.Sagas;
using CalsaBex.DomainServices;
using CalsaBex.Models;
using Volo.Abp;
using Volo.Abp.Application.Services;

namespace CalsaBex.Application.Services;

/// <summary>
/// <see cref="ISagaAppService"/> 的实现 。按项目读取 Saga 的摘要与文件 。
/// </summary>
[RemoteService(false)]
public class SagaAppService : ApplicationService, ISagaAppService
{
    private readonly IProjectRepository _projectRepository;
    private readonly SagaFileReader _reader;
    private readonly ILogger<SagaAppService> _logger;

    /// <summary>
    /// 初始化服务的新实例 。
    /// </summary>
    public SagaAppService(
        IProjectRepository projectRepository,
        SagaFileReader reader,
        ILogger<SagaAppService> logger)
    {
        _projectRepository = projectRepository;
        _reader = reader;
        _logger = logger;
    }

    public async Task<SagaSummaryDto> GetSagaSummaryAsync(
        Guid projectId,
        string sagaId,
        CancellationToken cancellationToken = default)
    {
        // Runs before the repository call, so a rejected ID costs no project lookup.
        SagaFileReader.ValidateId(sagaId);
        var project = await _projectRepository.FindAsync(ProjectId.From(projectId));
        if (project is null)
        {
            throw new BusinessException("PCode.Project.NotFound", $"Project '{projectId}' was not found.");
        }

        try
        {
            // The project's stored path is the root the reader works under, and the token is
            // passed on so an aborted request stops the read.
            return await _reader.ReadAsync(project.Path, sagaId, cancellationToken);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // The log keeps the exception detail, while the caller gets only the stable code and a
            // fixed message. Exceptions of any other type propagate unchanged.
            _logger.LogWarning(ex, "Could not read Saga {SagaId} for project {ProjectId}", sagaId, projectId);
            throw new BusinessException("PCode.Saga.ReadFailed", "Saga data could not be read.");
        }
    }

    public async Task<SagaFileDto> GetSagaFileAsync(
        Guid projectId,
        string sagaId,
        SagaFileKind kind,
        CancellationToken cancellationToken = default)
    {
        SagaFileReader.ValidateId(sagaId);
        var project = await _projectRepository.FindAsync(ProjectId.From(projectId));
        if (project is null)
        {
            throw new BusinessException("PCode.Project.NotFound", $"Project '{projectId}' was not found.");
        }

        try
        {
            return await _reader.ReadFileAsync(project.Path, sagaId, kind, cancellationToken);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // Same mapping as the summary read, with the file kind added to the log.
            _logger.LogWarning(
                ex,
                "Could not read {Kind} of Saga {SagaId} for project {ProjectId}",
                kind,
                sagaId,
                projectId);
            throw new BusinessException("PCode.Saga.ReadFailed", "Saga data could not be read.");
        }
    }
}

/*
 * Serves the HTTP endpoints for proposal sessions: submitting annotations, generating a proposal
 * name, and using AI to rewrite the description or the title. Each endpoint loads a session
 * snapshot through RequireSessionSnapshotAsync, returns that helper's error result when the
 * session is not valid, and rejects any session whose type is not Proposal with 400. Work then
 * goes to Orleans grains: the AI grain produces names and titles, and the session grain stores the
 * changes. Only annotation submission broadcasts a SessionUpdated message, and description
 * optimization runs in the background while the caller gets a task id at once.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Orleans;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Application.Contracts.Dto.DescriptionOptimization;
using CalsaBex.Models;
using CalsaBex.Orleans;

namespace CalsaBex.Web.Controllers;

/// <summary>
/// Sessions Features: File Operations,Lifecycle Management,Message Queue Management,
/// </summary>
public partial class SessionsController
{
    /// <summary>
    /// 處理提案註釋
    /// </summary>
    [HttpPost("{sessionId:guid}/annotations")]
    [ProducesResponseType(typeof(AnnotationSubmissionResponseDto), 200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(404)]
    [ProducesResponseType(typeof(ErrorDto), 500)]
    [Produces("application/json")]
    public async Task<ActionResult<AnnotationSubmissionResponseDto>> SubmitAnnotations(
        Guid sessionId,
        [FromBody] AnnotationSubmissionDto request)
    {
        var sessionIdValue = SessionId.New(sessionId);

        // 查詢 session 確認是否存在 (使用 GAgent aggregate)
        var (isValid, session, errorResult) = await RequireSessionSnapshotAsync(sessionIdValue);
        // When the lookup fails, errorResult is returned unchanged, so the status code and body
        // come from RequireSessionSnapshotAsync rather than from this action.
        if (!isValid)
        {
            return errorResult!;
        }

        // 驗證是否為 proposal session
        if (session!.Type != SessionType.Proposal)
        {
            return BadRequest(new { error = "Annotations can only be submitted for proposal sessions" });
        }

        // 確保 proposal_name 存在（表示使用者已經設定了提案名稱）
        if (string.IsNullOrWhiteSpace(session.ProposalName))
        {
            // The name check uses IsNullOrWhiteSpace, so a whitespace-only name counts as missing
            // here, while GenerateProposalName's IsNullOrEmpty check treats the same name as
            // already set and answers 409.
            return BadRequest(new { error = "Proposal name is required before processing annotations" });
        }

        // 驗證請求
        if (request.Files == null || request.Files.Count == 0)
        {
            return BadRequest(new { error = "At least one file with annotations must be provided" });
        }

        // TotalAnnotations is a count supplied by the client and is never compared with the blocks
        // actually sent; it only has to be positive and is echoed back in the response.
        if (request.TotalAnnotations <= 0)
        {
            return BadRequest(new { error = "Total annotations count must be greater than 0" });
        }

        // The body's SessionId string is only checked for presence and is not compared with the
        // route sessionId.
        if (string.IsNullOrWhiteSpace(request.SessionId))
        {
            return BadRequest(new { error = "Session ID is required" });
        }

        // 驗證每個文件的註釋數據
        var validationErrors = new List<string>();

        // Errors are collected across every file and block instead of returning on the first one,
        // so a single 400 response lists all problems under details.
        foreach (var file in request.Files)
        {
            if (string.IsNullOrWhiteSpace(file.FilePath))
            {
                validationErrors.Add("File path is required for all files");
                // A file without a path skips its remaining checks, because every other message
                // names the file by its path.
                continue;
            }

            if (string.IsNullOrWhiteSpace(file.FileName))
            {
                validationErrors.Add($"File name is required for file: {file.FilePath}");
            }

            // 驗證塊級註釋（如果有的話）
            foreach (var blockAnnotation in file.BlockAnnotations)
            {
                if (blockAnnotation.StartLineNumber <= 0 || blockAnnotation.EndLineNumber <= 0)
                {
                    validationErrors.Add($"Block start and end line numbers must be greater than 0 for file: {file.FilePath}");
                }

                if (blockAnnotation.StartLineNumber > blockAnnotation.EndLineNumber)
                {
                    validationErrors.Add($"Block start line number must be less than or equal to end line number for file: {file.FilePath}");
                }

                if (string.IsNullOrWhiteSpace(blockAnnotation.BlockType))
                {
                    validationErrors.Add($"Block type cannot be empty for block (lines {blockAnnotation.StartLineNumber}-{blockAnnotation.EndLineNumber}) in file: {file.FilePath}");
                }

                if (string.IsNullOrWhiteSpace(blockAnnotation.AnnotationText))
                {
                    validationErrors.Add($"Annotation text cannot be empty for block (lines {blockAnnotation.StartLineNumber}-{blockAnnotation.EndLineNumber}) in file: {file.FilePath}");
                }

                // The empty check stops Length from being read on a null text; exactly 1000
                // characters passes and 1001 fails.
                if (!string.IsNullOrEmpty(blockAnnotation.AnnotationText) && blockAnnotation.AnnotationText.Length > 1000)
                {
                    validationErrors.Add($"Annotation text cannot exceed 1000 characters for block (lines {blockAnnotation.StartLineNumber}-{blockAnnotation.EndLineNumber}) in file: {file.FilePath}");
                }
            }

            // 驗證檔案級別註釋長度
            if (!string.IsNullOrEmpty(file.FileAnnotation) && file.FileAnnotation.Length > 5000)
            {
                // The file-level limit is 5000 characters inclusive, and an empty or missing file
                // annotation is allowed.
                validationErrors.Add($"File-level annotation cannot exceed 5000 characters for file: {file.FilePath}");
            }
        }

        if (validationErrors.Any())
        {
            return BadRequest(new { error = "Validation failed", details = validationErrors });
        }

        try
        {
            // 通過 Session Grain 處理註釋提交 (使用 GAgent pattern)
            var sessionGrain = _grainFactory.GetSessionGrain(sessionIdValue);
            // The grain call is awaited before the snapshot is read again, so the broadcast below
            // carries the state after submission.
            await sessionGrain.ProcessAnnotationsAsync(request);

            // 獲取最新的session資料並廣播SessionUpdated信號
            var updatedSessionDto = await TryGetSessionSnapshotAsync(sessionIdValue);

            // When the re-read returns null, only a warning is logged and the client still gets
            // 200.
            if (updatedSessionDto != null)
            {
                await _messageService.SendSessionUpdatedAsync(sessionIdValue, updatedSessionDto);
                _logger.LogInformation("SessionUpdated signal sent for session {SessionId} after annotation submission", sessionIdValue);
            }
            else
            {
                _logger.LogWarning("Session {SessionId} not found after annotation processing. Skipping SignalR update.", sessionIdValue);
            }

            // Both counts echo the request: AnnotationCount is the client's TotalAnnotations and
            // FileCount is the number of submitted file entries.
            return Ok(new AnnotationSubmissionResponseDto
            {
                Message = "Annotation submission queued for processing",
                AnnotationCount = request.TotalAnnotations,
                FileCount = request.Files.Count
            });
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to process annotations for session {SessionId}", sessionId);
            return StatusCode(500, new ErrorDto { Error = "Failed to process annotations" });
        }
    }

    /// <summary>
    /// 生成簡潔的提案名稱
    /// </summary>
    [HttpPost("{sessionId:guid}/generate-proposal-name")]
    [ProducesResponseType(typeof(ProposalNameResponseDto), 200)]
    [ProducesResponseType(typeof(ErrorDto), 400)]
    [ProducesResponseType(404)]
    [ProducesResponseType(typeof(ErrorDto), 409)]
    [ProducesResponseType(typeof(ErrorDto), 500)]
    [Produces("application/json")]
    public async Task<ActionResult<ProposalNameResponseDto>> GenerateProposalName(Guid sessionId)
    {
        var sessionIdValue = SessionId.New(sessionId);

        // 查詢 session 確認是否存在 (使用 GAgent aggregate)
        var (isValid, session, errorResult) = await RequireSessionSnapshotAsync(sessionIdValue);
        if (!isValid)
        {
            return errorResult!;
        }

        // 驗證是否為 proposal session
        if (session!.Type != SessionType.Proposal)
        {
            return BadRequest(new ErrorDto { Error = "Proposal name can only be generated for proposal sessions" });
        }

        // 檢查是否已經生成過提案名稱
        if (!string.IsNullOrEmpty(session.ProposalName))
        {
            // A proposal name is generated once per session, and any non-empty existing name
            // causes 409 instead of being overwritten.
            return Conflict(new ErrorDto { Error = "Proposal name already exists for this session" });
        }

        try
        {
            // 獲取AI服務
            var aiGrain = _grainFactory.GetAIGrain();
            // A null description is sent as an empty string, and the working directory takes
            // precedence over the project path unless it is null or empty.
            var proposalName = await aiGrain.GenerateProposalNameAsync(
                session.Title,
                session.Description ?? "",
                string.IsNullOrEmpty(session.WorkingDirectory) ? session.ProjectPath : session.WorkingDirectory);

            // 使用 Session Grain 更新提案名稱
            var sessionGrain = _grainFactory.GetSessionGrain(sessionIdValue);
            await sessionGrain.SetProposalNameAsync(proposalName);

            // 不要在這裡廣播更新！讓前端在收到響應後手動更新緩存

            return Ok(new ProposalNameResponseDto { ProposalName = proposalName });
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to generate proposal name for session {SessionId}", sessionId);
            return StatusCode(500, new ErrorDto { Error = "Failed to generate proposal name" });
        }
    }

    /// <summary>
    /// 手動觸發提案描述優化
    /// </summary>
    [HttpPost("{sessionId:guid}/optimize-description")]
    [ProducesResponseType(typeof(OptimizationTaskResponseDto), 200)]
    [ProducesResponseType(typeof(ErrorDto), 400)]
    [ProducesResponseType(404)]
    [ProducesResponseType(typeof(ErrorDto), 500)]
    [Produces("application/json")]
    public async Task<ActionResult<OptimizationTaskResponseDto>> OptimizeDescription(
        Guid sessionId,
        [FromBody] OptimizeDescriptionRequest request)
    {
        // The ASP.NET Core trace identifier serves as the correlation id, with a fresh
        // 32-character hex GUID as fallback; it appears in every log entry and error body here so
        // a client error can be matched to the logs.
        var correlationId = HttpContext.TraceIdentifier;
        if (string.IsNullOrWhiteSpace(correlationId))
        {
            correlationId = Guid.NewGuid().ToString("N");
        }

        // The local function captures correlationId, so every ErrorDto from this action carries
        // the same id along with a fixed error code.
        ErrorDto BuildError(string message, string errorCode) => new()
        {
            Error = message,
            ErrorCode = errorCode,
            CorrelationId = correlationId
        };

        var sessionIdValue = SessionId.New(sessionId);

        // 查詢 session 確認是否存在 (使用 GAgent aggregate)
        var (isValid, session, errorResult) = await RequireSessionSnapshotAsync(sessionIdValue);
        if (!isValid)
        {
            return errorResult!;
        }

        // 驗證是否為 proposal session
        if (session!.Type != SessionType.Proposal)
        {
            _logger.LogWarning(
                "Manual optimize rejected due to invalid session type. SessionId={SessionId}, Type={SessionType}, ErrorCode={ErrorCode}, CorrelationId={CorrelationId}",
                sessionId,
                session.Type,
                "PROPOSAL_OPTIMIZE_INVALID_SESSION_TYPE",
                correlationId);
            return BadRequest(BuildError("Description can only be optimized for proposal sessions", "PROPOSAL_OPTIMIZE_INVALID_SESSION_TYPE"));
        }

        if (string.IsNullOrWhiteSpace(request.Description))
        {
            _logger.LogWarning(
                "Manual optimize rejected due to empty description. SessionId={SessionId}, ErrorCode={ErrorCode}, CorrelationId={CorrelationId}",
                sessionId,
                "PROPOSAL_OPTIMIZE_EMPTY_DESCRIPTION",
                correlationId);
            return BadRequest(BuildError("Description cannot be empty", "PROPOSAL_OPTIMIZE_EMPTY_DESCRIPTION"));
        }

        // Only Initializing, Ready and NotStarted allow optimization; any other status returns 400
        // with the status name in the message.
        if (session.Status is not (SessionStatus.Initializing or SessionStatus.Ready or SessionStatus.NotStarted))
        {
            _logger.LogWarning(
                "Manual optimize rejected due to unsupported state. SessionId={SessionId}, Status={Status}, ErrorCode={ErrorCode}, CorrelationId={CorrelationId}",
                sessionId,
                session.Status,
                "PROPOSAL_OPTIMIZE_UNSUPPORTED_STATE",
                correlationId);
            return BadRequest(BuildError(
                $"Cannot optimize description while session is in {session.Status} state",
                "PROPOSAL_OPTIMIZE_UNSUPPORTED_STATE"));
        }

        try
        {
            // taskId is generated here and used only in the response and in the background log
            // entry.
            var taskId = Guid.NewGuid().ToString();
            // This uses IsNullOrWhiteSpace, so a whitespace-only working directory falls back to
            // the project path here, while the other endpoints in this file would pass it through.
            var projectPath = string.IsNullOrWhiteSpace(session.WorkingDirectory)
                ? session.ProjectPath
                : session.WorkingDirectory;

            // The task is discarded, so the response goes out before the grain call finishes, and
            // any failure in it is only logged and never reaches the client, which has already
            // seen "Processing".
            _ = Task.Run(async () =>
            {
                using var timeoutCts = new CancellationTokenSource(TimeSpan.FromSeconds(CommandTimeoutConstants.ProposalOptimizeTimeoutSeconds));
                try
                {
                    _logger.LogInformation(
                        "Manual optimize used direct grain chain. SessionId={SessionId}, Status={Status}, ConnectionId={ConnectionId}, CorrelationId={CorrelationId}",
                        sessionId,
                        session.Status,
                        "N/A",
                        correlationId);

                    // 使用 Session Grain 發送優化請求
                    var sessionGrain = _grainFactory.GetGrain<ISessionGrain>(sessionIdValue.Value.ToString());
                    // The grain is addressed by the session GUID as a string, and the description
                    // sent comes from the request body, not from the stored session.
                    await sessionGrain.SendManualOptimizeMessageAsync(
                        request.Description,
                        projectPath);

                    _logger.LogInformation("Manual optimization command published for session {SessionId} (task: {TaskId})",
                        sessionId, taskId);
                }
                catch (System.Exception ex)
                {
                    _logger.LogError(
                        ex,
                        "Failed to publish manual optimization command. SessionId={SessionId}, ErrorCode={ErrorCode}, CorrelationId={CorrelationId}",
                        sessionId,
                        OptimizeProposalApiErrors.PublishFailed,
                        correlationId);
                }
            });

            // The outer catch covers only failures while the background task is being set up,
            // because errors inside the task are caught within it.
            return Ok(new OptimizationTaskResponseDto
            {
                TaskId = taskId,
                Status = "Processing",
                SessionId = sessionId
            });
        }
        catch (System.Exception ex)
        {
            _logger.LogError(
                ex,
                "Failed to start optimization task. SessionId={SessionId}, ErrorCode={ErrorCode}, CorrelationId={CorrelationId}",
                sessionId,
                "PROPOSAL_OPTIMIZE_STARTUP_FAILED",
                correlationId);
            return StatusCode(500, BuildError("Failed to start optimization task", "PROPOSAL_OPTIMIZE_STARTUP_FAILED"));
        }
    }

    /// <summary>
    /// 使用AI根據當前描述優化並生成新的標題
    /// </summary>
    [HttpPost("{sessionId:guid}/optimize-title")]
    [ProducesResponseType(typeof(OptimizedTitleResponseDto), 200)]
    [ProducesResponseType(typeof(ErrorDto), 400)]
    [ProducesResponseType(404)]
    [ProducesResponseType(typeof(ErrorDto), 500)]
    [Produces("application/json")]
    public async Task<ActionResult<OptimizedTitleResponseDto>> OptimizeTitle(Guid sessionId)
    {
        var sessionIdValue = SessionId.New(sessionId);

        // 查詢 session 確認是否存在 (使用 GAgent aggregate)
        var (isValid, session, errorResult) = await RequireSessionSnapshotAsync(sessionIdValue);
        if (!isValid)
        {
            return errorResult!;
        }

        // 驗證是否為 proposal session
        if (session!.Type != SessionType.Proposal)
        {
            return BadRequest(new ErrorDto { Error = "Title can only be optimized for proposal sessions" });
        }

        // 檢查是否有描述可以用來優化標題
        if (string.IsNullOrWhiteSpace(session.Description))
        {
            // Title generation depends on the existing description, so a blank description returns
            // 400 before the AI grain is called.
            return BadRequest(new ErrorDto { Error = "Cannot optimize title: session has no description" });
        }

        try
        {
            // 獲取AI服務並使用現有的GenerateTitleAsync方法
            var aiGrain = _grainFactory.GetAIGrain();
            // The current title, description and effective directory go to the AI grain, and its
            // result replaces the title.
            var optimizedTitle = await aiGrain.GenerateTitleAsync(
                session.Title,
                session.Description,
                string.IsNullOrEmpty(session.WorkingDirectory) ? session.ProjectPath : session.WorkingDirectory);

            // 使用 Session Grain 更新標題
            var sessionGrain = _grainFactory.GetSessionGrain(sessionIdValue);
            // The update command sets only Title and sends no broadcast, unlike annotation
            // submission.
            await sessionGrain.UpdateSessionAsync(new SessionUpdateCommand { Title = optimizedTitle });

            return Ok(new OptimizedTitleResponseDto { OptimizedTitle = optimizedTitle });
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to optimize title for session {SessionId}", sessionId);
            return StatusCode(500, new ErrorDto { Error = "Failed to optimize title" });
        }
    }

}

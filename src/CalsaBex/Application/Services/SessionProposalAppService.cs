/*
 * Handles the proposal stages of a session (optimizing the description, starting generation,
 * archiving, execution and completion) and lists, counts, previews and imports the OpenSpec change
 * directories of a project that no session is linked to yet. The session operations load a
 * snapshot through SessionServiceSupport, check its type, status and proposal name, and then hand
 * off to the session grain, to SessionOptimizationService inside a unit of work, or to
 * ISessionAppService. Expected failures become ApiFailure responses with HTTP status codes. For
 * imports, each requested name is classified against the project's linked proposal names and its
 * change summary is read. The remaining names go to the project's session manager grain as one
 * batch command, and its answers are mapped back to the positions of the requested names.
 */
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Application.Contracts.Sessions;
using CalsaBex.Models;
using CalsaBex.Orleans;
using CalsaBex.Web.Controllers;
using CalsaBex.DomainServices;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Orleans;
using System.Text.Json;
using System.Text.Json.Nodes;
using Volo.Abp.DependencyInjection;

namespace CalsaBex.Application.Services;

/// <summary>
/// The service keeps no state beyond its injected dependencies. Most public methods turn a failed
/// precondition into a 400, a missing project or file into a 404 and an unexpected exception into a
/// 500.
/// </summary>
public sealed class SessionProposalAppService : ISessionProposalAppService
{
    private readonly IGrainFactory _grainFactory;
    private readonly IRootServiceProvider _rootServiceProvider;
    private readonly ISessionAppService _sessionAppService;
    private readonly ILogger<SessionProposalAppService> _logger;
    private readonly IOpenSpecService _openSpecService;
    private readonly IOpenSpecFileService _openSpecFileService;
    /// <summary>
    /// Used only when building the targetRepositories metadata that is attached to imported
    /// proposal sessions.
    /// </summary>
    private readonly SelectAllRepositoryResolver _selectAllRepositoryResolver;

    /// <summary>
    /// Imported titles are cut to this many characters. A 250-character summary title keeps its
    /// first 200 characters.
    /// </summary>
    private const int MaxImportedTitleLength = 200;
    /// <summary>
    /// Caps how many change directories ListUnlinkedOpenSpecChanges reads at the same time.
    /// </summary>
    private const int MaxParallelChangeReads = 4;
    /// <summary>
    /// Reported for requested names that the classifier already finds among the project's linked
    /// names, before the session manager grain is called.
    /// </summary>
    private const string AlreadyLinkedMessage =
        "A session in this project already uses this proposal name.";

    private const string ProjectNotFoundErrorCode = "PCode.Project.NotFound";
    private const string ChangeFileNotFoundErrorCode = "PCode.OpenSpec.ChangeFileNotFound";

    public SessionProposalAppService(
        IGrainFactory grainFactory,
        IRootServiceProvider rootServiceProvider,
        ISessionAppService sessionAppService,
        ILogger<SessionProposalAppService> logger,
        IOpenSpecService openSpecService,
        IOpenSpecFileService openSpecFileService,
        SelectAllRepositoryResolver selectAllRepositoryResolver)
    {
        _grainFactory = grainFactory;
        _rootServiceProvider = rootServiceProvider;
        _sessionAppService = sessionAppService;
        _logger = logger;
        _openSpecService = openSpecService;
        _openSpecFileService = openSpecFileService;
        _selectAllRepositoryResolver = selectAllRepositoryResolver;
    }

    /// <summary>
    /// Validates the session and request and moves the session into the optimizing state. It then
    /// runs the bundle optimization and, depending on whether the result validates, either marks
    /// the session optimized or restores its previous stable status. Any later exception also
    /// restores that status and surfaces as a 500.
    /// </summary>
    public async Task<ProposalOptimizationBundleResponseDto> OptimizeProposal(Guid sessionId, OptimizeProposalRequest request, string? correlationId = null)
    {
        // A blank correlation id is replaced by a new GUID in "N" format (32 hex digits, no
        // hyphens). The id is echoed in every error DTO and used in the history dedupe keys.
        string? correlationIdValue = correlationId;
        if (string.IsNullOrWhiteSpace(correlationIdValue))
        {
            correlationIdValue = Guid.NewGuid().ToString("N");
        }

        var sessionIdValue = SessionId.New(sessionId);
        var session = await SessionServiceSupport.RequireSnapshotAsync(_grainFactory, sessionIdValue);

        if (session.Type != SessionType.Proposal)
        {
            throw ApiFailure.Create(
                StatusCodes.Status400BadRequest,
                CreateOptimizeProposalError("Proposal optimization is only available for proposal sessions", "PROPOSAL_OPTIMIZE_INVALID_SESSION_TYPE"));
        }

        // The description is checked before the language, so a request that has both problems
        // reports the empty description.
        if (string.IsNullOrWhiteSpace(request.Description))
        {
            throw ApiFailure.Create(
                StatusCodes.Status400BadRequest,
                CreateOptimizeProposalError("Description cannot be empty", "PROPOSAL_OPTIMIZE_EMPTY_DESCRIPTION"));
        }

        // The language is normalized only when one is supplied, so null passes through as null. An
        // ArgumentException from Normalize becomes a 400 that carries the exception's message.
        string? proposalContentLanguage;
        try
        {
            proposalContentLanguage = request.ProposalContentLanguage is null
                ? null
                : Application.Contracts.Dto.ProposalContentLanguage.Normalize(
                    request.ProposalContentLanguage,
                    nameof(request.ProposalContentLanguage));
        }
        catch (ArgumentException exception)
        {
            _logger.LogWarning(exception,
                "Invalid proposal optimization language for session {SessionId}",
                sessionId);
            throw ApiFailure.Create(
                StatusCodes.Status400BadRequest,
                CreateOptimizeProposalError(exception.Message, "PROPOSAL_OPTIMIZE_INVALID_CONTENT_LANGUAGE"));
        }

        // Only stable states may start optimization: Drafting, where initialization leaves the
        // session; rerunning from ProposalOptimized or ExecutionFailed is allowed.
        if (session.Status is not (SessionStatus.Drafting or SessionStatus.ExecutionFailed or SessionStatus.ProposalOptimized))
        {
            throw ApiFailure.Create(
                StatusCodes.Status400BadRequest,
                CreateOptimizeProposalError($"Cannot optimize proposal while session is in {session.Status} state", "PROPOSAL_OPTIMIZE_UNSUPPORTED_STATE"));
        }

        // This starts as the snapshot status and is replaced by the status that
        // StartManualDescriptionOptimizationAsync returns. Both recovery calls restore this value.
        var previousStableStatus = session.Status;
        // Stays false if the start call itself throws, so the catch block below does not try to
        // recover a session that never left its stable state.
        var didEnterOptimizingState = false;

        try
        {
            previousStableStatus = await _rootServiceProvider.RunInUoWAsync<SessionOptimizationService, SessionStatus>(
                service => service.StartManualDescriptionOptimizationAsync(sessionIdValue));
            didEnterOptimizingState = true;

            // The title falls back to the session title. The original chief complaint falls back
            // to the value stored in the session metadata. "manual" is passed as the source label
            // for this run.
            var response = await _rootServiceProvider.RunInUoWAsync<SessionOptimizationService, ProposalOptimizationBundleResponseDto>(
                service => service.OptimizeProposalBundleAsync(
                    sessionIdValue,
                    new ProposalOptimizationBundleRequestDto
                    {
                        Title = request.Title ?? session.Title,
                        Description = request.Description,
                        IsDefaultTitle = request.IsDefaultTitle,
                        OptimizationDirection = request.OptimizationDirection,
                        OriginalChiefComplaint = request.OriginalChiefComplaint
                            ?? SessionCrudAppService.GetOriginalChiefComplaintFromSessionMetadata(session.Metadata),
                        ScenarioSettings = request.ScenarioSettings,
                        ProposalContentLanguage = proposalContentLanguage
                    },
                    correlationIdValue,
                    "manual"));

            // An invalid result does not throw. The session is restored to its previous stable
            // status, and the response, with its validation details, is still returned to the
            // caller.
            if (response.Result.Validation.IsValid)
            {
                await _rootServiceProvider.RunInUoWAsync<SessionOptimizationService>(
                    service => service.SetStatusOptimizedAsync(sessionIdValue));
            }
            else
            {
                await _rootServiceProvider.RunInUoWAsync<SessionOptimizationService>(
                    service => service.RecoverManualDescriptionOptimizationAsync(sessionIdValue, previousStableStatus));
            }

            // History is recorded only for a valid result. Any failure while recording is logged
            // and swallowed, so the request still succeeds. Both the timeline event and the
            // counter mutation get the same dedupe key, made from the session id and the
            // correlation id.
            if (response.Result.Validation.IsValid)
            {
                try
                {
                    await _grainFactory.GetHistoricalTimelineGrain().RecordAsync(SystemHistoryFactory.CreateTimelineEvent(
                        entityType: "proposal",
                        entityId: string.IsNullOrWhiteSpace(response.Summary.AppliedProposalName)
                            ? sessionIdValue.Value
                            : response.Summary.AppliedProposalName,
                        code: "proposal.optimized",
                        dedupeKey: $"proposal-optimized:{sessionIdValue.Value}:{correlationIdValue}",
                        metadata: new
                        {
                            proposalName = response.Summary.AppliedProposalName,
                            title = response.Summary.AppliedTitle,
                            fromStatus = previousStableStatus.ToString(),
                            toStatus = "optimize",
                            result = "optimized",
                            sessionCode = session.Code,
                            sessionTitle = session.Title
                        },
                        projectId: session.ProjectId.Value.ToString("D"),
                        sessionId: sessionIdValue.Value,
                        source: "sessions-controller",
                        actorId: null,
                        correlationId: correlationIdValue,
                        occurredAtUtc: DateTime.UtcNow));

                    await _grainFactory.GetGlobalCounterGrain().IncrementAsync(SystemHistoryFactory.CreateCounterMutation(
                        metric: "proposalOptimizedCount",
                        delta: 1,
                        dedupeKey: $"proposal-optimized:{sessionIdValue.Value}:{correlationIdValue}",
                        occurredAtUtc: DateTime.UtcNow));
                }
                catch (Exception exception)
                {
                    _logger.LogWarning(
                        exception,
                        "Failed to emit proposal optimization history for session {SessionId}",
                        sessionId);
                }
            }

            return response;
        }
        catch (Exception ex)
        {
            if (didEnterOptimizingState)
            {
                try
                {
                    await _rootServiceProvider.RunInUoWAsync<SessionOptimizationService>(
                        service => service.RecoverManualDescriptionOptimizationAsync(sessionIdValue, previousStableStatus));
                }
                catch (Exception rollbackEx)
                {
                    _logger.LogError(
                        rollbackEx,
                        "Proposal bundle optimization rollback failed. SessionId={SessionId}, CorrelationId={CorrelationId}",
                        sessionId,
                        correlationIdValue);
                }
            }

            _logger.LogError(ex, "Failed to optimize proposal bundle. SessionId={SessionId}, CorrelationId={CorrelationId}", sessionId, correlationIdValue);
            throw ApiFailure.Create(
                StatusCodes.Status500InternalServerError,
                CreateOptimizeProposalError("Failed to optimize proposal bundle", "PROPOSAL_OPTIMIZE_STARTUP_FAILED"));
        } 

        // Captures correlationIdValue, so even errors raised before the state change carry the
        // resolved correlation id.
        ErrorDto CreateOptimizeProposalError(string message, string code)
            => new()
            {
                Error = message,
                ErrorCode = code,
                CorrelationId = correlationIdValue
            };
    }

    /// <summary>
    /// Requires a proposal session that already has a proposal name. The method returns as soon as
    /// the session grain accepts the generate call, so completion is reported elsewhere.
    /// </summary>
    public async Task<SimpleMessageResponseDto> GenerateProposal(
        Guid sessionId,
        GenerateProposalRequestDto request)
    {
        var sessionIdValue = SessionId.New(sessionId);
        var session = await SessionServiceSupport.RequireSnapshotAsync(_grainFactory, sessionIdValue);

        if (session.Type != SessionType.Proposal)
        {
            throw ApiFailure.Create(
                StatusCodes.Status400BadRequest,
                new ErrorDto { Error = "Proposal can only be generated for proposal sessions" });
        }

        if (string.IsNullOrEmpty(session.ProposalName))
        {
            throw ApiFailure.Create(
                StatusCodes.Status400BadRequest,
                new ErrorDto { Error = "Proposal name must be generated first" });
        }

        try
        {
            // Any ArgumentException from either Normalize call is caught below and returned as a
            // 400 with the exception's message instead of a 500.
            ProposalPlanningDirections.Normalize(
                request?.EnableExploreMode,
                request?.PlanningDirections);
            // nameof is evaluated at compile time, so this argument is safe even when request is
            // null.
            var proposalContentLanguage = ProposalContentLanguage.Normalize(
                request?.ProposalContentLanguage,
                nameof(request.ProposalContentLanguage));
            var sessionGrain = _grainFactory.GetSessionGrain(sessionIdValue);
            // Only the language is replaced by its normalized value. The explore flag, the
            // planning directions and the hero id are forwarded from the request as they are.
            var options = new GenerateProposalOperationOptions
            {
                EnableExploreMode = request?.EnableExploreMode,
                PlanningDirections = request?.PlanningDirections,
                HeroId = request?.HeroId,
                ProposalContentLanguage = proposalContentLanguage
            };
            await sessionGrain.GenerateProposalAsync(sessionIdValue, options);
            return new SimpleMessageResponseDto
            {
                Message = "Proposal generation started"
            };
        }
        catch (ArgumentException exception)
        {
            _logger.LogWarning(exception,
                "Invalid proposal generation request for session {SessionId}",
                sessionId);
            throw ApiFailure.Create(
                StatusCodes.Status400BadRequest,
                new ErrorDto { Error = exception.Message });
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to generate proposal for session {SessionId}", sessionId);
            throw ApiFailure.Create(
                StatusCodes.Status500InternalServerError,
                new ErrorDto { Error = "Failed to generate proposal" });
        }
    }

    /// <summary>
    /// Unlike execution, archiving does not check the session status. It needs only a proposal
    /// session with a proposal name.
    /// </summary>
    public async Task<SessionResponseDto> ArchiveSession(Guid sessionId, ArchiveSessionRequestDto request)
    {
        var sessionIdValue = SessionId.New(sessionId);
        var session = await SessionServiceSupport.RequireSnapshotAsync(_grainFactory, sessionIdValue);

        if (session.Type != SessionType.Proposal)
        {
            throw ApiFailure.Create(
                StatusCodes.Status400BadRequest,
                new ErrorDto { Error = "Only proposal sessions can be archived" });
        }

        if (string.IsNullOrEmpty(session.ProposalName))
        {
            throw ApiFailure.Create(
                StatusCodes.Status400BadRequest,
                new ErrorDto { Error = "Proposal name is required before archiving" });
        }

        try
        {
            var sessionGrain = _grainFactory.GetSessionGrain(sessionIdValue);
            var options = new ArchiveProposalOperationOptions
            {
                HeroId = request?.HeroId
            };
            await sessionGrain.ArchiveProposalAsync(sessionIdValue, options);
            // The response is read back from the grain after the archive call, so it reflects the
            // archived state rather than the snapshot loaded earlier.
            return await sessionGrain.GetSessionResponseAsync();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to archive session {SessionId}", sessionId);
            throw ApiFailure.Create(
                StatusCodes.Status500InternalServerError,
                new ErrorDto { Error = "Failed to archive session" });
        }
    }

    /// <summary>
    /// Checks run in the order type, status, then proposal name. Each failed check returns a 400
    /// before the grain is called.
    /// </summary>
    public async Task<SimpleMessageResponseDto> ExecuteProposal(Guid sessionId, ExecuteProposalRequestDto request)
    {
        var sessionIdValue = SessionId.New(sessionId);
        var session = await SessionServiceSupport.RequireSnapshotAsync(_grainFactory, sessionIdValue);

        if (session.Type != SessionType.Proposal)
        {
            throw ApiFailure.Create(
                StatusCodes.Status400BadRequest,
                new ErrorDto { Error = "Only proposal sessions can be executed" });
        }

        // Execution is only allowed once the generated proposal is in review (Reviewing) or after a
        // valid optimization has set ProposalOptimized.
        if (session.Status is not (SessionStatus.Reviewing or SessionStatus.ProposalOptimized))
        {
            throw ApiFailure.Create(
                StatusCodes.Status400BadRequest,
                new ErrorDto { Error = $"Proposal must be in a valid state to execute. Current state: {session.Status}" });
        }

        if (string.IsNullOrEmpty(session.ProposalName))
        {
            throw ApiFailure.Create(
                StatusCodes.Status400BadRequest,
                new ErrorDto { Error = "Proposal name is required before executing" });
        }

        try
        {
            var sessionGrain = _grainFactory.GetSessionGrain(sessionIdValue);
            var options = new ExecuteProposalOperationOptions
            {
                HeroId = request?.HeroId
            };
            await sessionGrain.ExecuteProposalAsync(sessionIdValue, options);
            return new SimpleMessageResponseDto
            {
                Message = "Proposal execution started"
            };
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to execute proposal for session {SessionId}", sessionId);
            throw ApiFailure.Create(
                StatusCodes.Status500InternalServerError,
                new ErrorDto { Error = "Failed to execute proposal" });
        }
    }

    /// <summary>
    /// Only the status is checked here, not the session type. Any session in ExecutionCompleted
    /// status can be completed.
    /// </summary>
    public async Task<SessionResponseDto> CompleteSession(Guid sessionId)
    {
        var sessionIdValue = SessionId.New(sessionId);
        var session = await SessionServiceSupport.RequireSnapshotAsync(_grainFactory, sessionIdValue);

        if (session.Status != SessionStatus.ExecutionCompleted)
        {
            throw ApiFailure.Create(
                StatusCodes.Status400BadRequest,
                new ErrorDto { Error = $"Session must be in ExecutionCompleted status to mark as completed. Current status: {session.Status}" });
        }

        try
        {
            // Completion is delegated to ISessionAppService. Any exception it throws becomes a
            // generic 500.
            return await _sessionAppService.CompleteAsync(sessionIdValue);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to complete session {SessionId}", sessionId);
            throw ApiFailure.Create(
                StatusCodes.Status500InternalServerError,
                new ErrorDto { Error = "Failed to complete session" });
        }
    }

    /// <summary>
    /// Lists every change directory except those classified as Linked. Importable entries and
    /// NotImportable entries both appear, and the NotImportable ones carry a reason.
    /// </summary>
    public async Task<UnlinkedOpenSpecChangesListResponseDto> ListUnlinkedOpenSpecChanges(Guid projectId)
    {
        var project = await RequireProjectAsync(projectId);
        var linkedNames = await LoadLinkedNamesAsync(project.Id);

        var allNames = await _openSpecService.ListChangeDirectoriesAsync(project.Path);
        var candidates = allNames
            .Select(name => (Name: name, Importability: OpenSpecChangeClassifier.Classify(name, linkedNames)))
            .Where(candidate => candidate.Importability != OpenSpecChangeImportability.Linked)
            .ToList();

        var entries = new UnlinkedOpenSpecChangeDto[candidates.Count];
        // With 10 candidates, at most 4 ReadListEntryAsync calls are in flight at once, and the
        // rest wait on the semaphore.
        var gate = new SemaphoreSlim(MaxParallelChangeReads);
        try
        {
            // Each task writes to its own slot of the array, so the response keeps the directory
            // listing order whatever order the reads finish in.
            await Task.WhenAll(Enumerable.Range(0, candidates.Count).Select(async index =>
            {
                await gate.WaitAsync();
                try
                {
                    entries[index] = await ReadListEntryAsync(
                        project.Path,
                        candidates[index].Name,
                        candidates[index].Importability);
                }
                finally
                {
                    // Released in finally so that a failing read does not hold a slot.
                    // Task.WhenAll still rethrows that failure to the caller.
                    gate.Release();
                }
            }));

            return new UnlinkedOpenSpecChangesListResponseDto
            {
                Changes = entries.ToList()
            };
        }
        finally
        {
            // Disposed only after WhenAll has completed or thrown, so no task can still be waiting
            // on the semaphore.
            gate.Dispose();
        }
    }

    /// <summary>
    /// Counts only Importable names. NotImportable names appear in the list but not in this count,
    /// so the two can differ.
    /// </summary>
    public async Task<UnlinkedOpenSpecChangeCountDto> CountUnlinkedOpenSpecChanges(Guid projectId)
    {
        var project = await RequireProjectAsync(projectId);
        var linkedNames = await LoadLinkedNamesAsync(project.Id);

        var allNames = await _openSpecService.ListChangeDirectoriesAsync(project.Path);
        var count = allNames.Count(name =>
            OpenSpecChangeClassifier.Classify(name, linkedNames) == OpenSpecChangeImportability.Importable);

        return new UnlinkedOpenSpecChangeCountDto { Count = count };
    }

    /// <summary>
    /// Neither the change name nor its linked state is checked here. Whatever ReadChangeFileAsync
    /// returns is served as the preview, and a null result becomes a 404 with its own error code.
    /// </summary>
    public async Task<UnlinkedOpenSpecChangeFileDto> GetUnlinkedOpenSpecChangeFile(
        Guid projectId,
        string changeName,
        string filePath)
    {
        var project = await RequireProjectAsync(projectId);
        var content = await _openSpecService.ReadChangeFileAsync(project.Path, changeName, filePath);

        if (content is null)
        {
            throw ApiFailure.Create(
                StatusCodes.Status404NotFound,
                new ErrorDto
                {
                    Error = "The change file is not available for preview.",
                    ErrorCode = ChangeFileNotFoundErrorCode
                });
        }

        return new UnlinkedOpenSpecChangeFileDto
        {
            FilePath = filePath,
            Content = content
        };
    }

    /// <summary>
    /// Returns one result per requested name, in the same order. Names rejected locally get
    /// NOT_IMPORTABLE, ALREADY_LINKED or NOT_FOUND. All other names are sent to the session manager
    /// grain in a single batch.
    /// </summary>
    public async Task<ImportOpenSpecChangesResultDto> ImportOpenSpecChanges(
        Guid projectId,
        IReadOnlyList<string> changeNames)
    {
        // A null list fails before the project lookup. An empty list returns an empty result
        // without calling the resolver or the grain.
        ArgumentNullException.ThrowIfNull(changeNames);

        var project = await RequireProjectAsync(projectId);
        // The linked-name set is loaded once and not updated in the loop. A name requested twice
        // is therefore classified the same way both times and may enter the batch twice, leaving
        // the outcome to the session manager grain.
        var linkedNames = await LoadLinkedNamesAsync(project.Id);

        var results = new ImportOpenSpecChangeEntryDto[changeNames.Count];
        var pending = new List<(int Index, string ProposalName, string Title, string? Description)>();

        for (var index = 0; index < changeNames.Count; index++)
        {
            var name = changeNames[index];
            var importability = OpenSpecChangeClassifier.Classify(name, linkedNames);

            if (importability == OpenSpecChangeImportability.NotImportable)
            {
                results[index] = Outcome(name, "NOT_IMPORTABLE",
                    NotImportableReasonFor(name));
                continue;
            }

            if (importability == OpenSpecChangeImportability.Linked)
            {
                results[index] = Outcome(name, "ALREADY_LINKED",
                    AlreadyLinkedMessage);
                continue;
            }

            // A null summary means the change directory was not found, so nothing is sent for that
            // name.
            var summary = await _openSpecService.ReadChangeSummaryAsync(project.Path, name);
            if (summary is null)
            {
                results[index] = Outcome(name, "NOT_FOUND",
                    "No change with this name exists in openspec/changes.");
                continue;
            }

            // A blank title falls back to the change name. A non-blank title is trimmed before the
            // 200-character limit is applied.
            var title = string.IsNullOrWhiteSpace(summary.Title) ? name : summary.Title.Trim();
            if (title.Length > MaxImportedTitleLength)
            {
                title = title[..MaxImportedTitleLength];
            }

            // A blank summary becomes a null description instead of an empty one.
            var description = string.IsNullOrWhiteSpace(summary.Summary) ? null : summary.Summary;
            pending.Add((index, name, title, description));
        }

        if (pending.Count > 0)
        {
            // Resolved once for the whole batch, so every item carries the same metadata string.
            // It is null when the project has no target repositories.
            var metadata = await ResolveTargetRepositoriesMetadataAsync(project);
            var command = new ProposalImportCommand
            {
                ProjectId = project.Id,
                Items = pending.Select(item => new ProposalImportItem
                {
                    ProposalName = item.ProposalName,
                    Title = item.Title,
                    Description = item.Description,
                    Metadata = metadata
                }).ToList()
            };

            var graphResult = await _grainFactory
                .GetSessionManagerGrain(project.Id)
                .ImportProposalSessionsAsync(command);

            // Entries are matched to pending items by position. A differing count would misalign
            // results, so the method throws InvalidOperationException here instead of returning an
            // ApiFailure.
            if (graphResult.Entries.Count != pending.Count)
            {
                throw new InvalidOperationException(
                    $"The session manager answered {graphResult.Entries.Count} entries for {pending.Count} imported changes.");
            }

            for (var i = 0; i < pending.Count; i++)
            {
                // Writes each grain answer back into the slot of the name it belongs to, next to
                // the results that were set locally.
                results[pending[i].Index] = MapImportEntry(graphResult.Entries[i]);
            }
        }

        return new ImportOpenSpecChangesResultDto { Results = results.ToList() };
    }

    /// <summary>
    /// Loads the project through the repository inside a unit of work. A null result becomes a 404
    /// carrying ProjectNotFoundErrorCode.
    /// </summary>
    private async Task<Project> RequireProjectAsync(Guid projectId)
    {
        var project = await _rootServiceProvider.RunInUoWAsync<IProjectRepository, Project?>(
            repository => repository.GetByIdDirectAsync(ProjectId.New(projectId)));

        return project ?? throw ApiFailure.Create(StatusCodes.Status404NotFound, new ErrorDto
        {
            Error = "Project not found",
            ErrorCode = ProjectNotFoundErrorCode
        });
    }

    /// <summary>
    /// Collects the proposal names of the project's sessions. The classifier builds the set, so the
    /// rule for matching names belongs to it.
    /// </summary>
    private async Task<IReadOnlySet<string>> LoadLinkedNamesAsync(ProjectId projectId)
    {
        var proposalNames = await _rootServiceProvider.RunInUoWAsync<ISessionRepository, IReadOnlyList<string>>(
            repository => repository.GetProposalNamesByProjectAsync(projectId));

        return OpenSpecChangeClassifier.CreateLinkedNameSet(proposalNames);
    }

    /// <summary>
    /// Reads the summary and then the task progress of one change, one after the other. A missing
    /// summary yields the name as the title, an empty summary, no files and HasProposalFile false.
    /// Missing progress leaves both task counts null.
    /// </summary>
    private async Task<UnlinkedOpenSpecChangeDto> ReadListEntryAsync(
        string projectPath,
        string name,
        OpenSpecChangeImportability importability)
    {
        var summary = await _openSpecService.ReadChangeSummaryAsync(projectPath, name);
        var progress = await _openSpecFileService.GetChangeTasksProgressAsync(projectPath, name);

        return new UnlinkedOpenSpecChangeDto
        {
            Name = name,
            Title = summary?.Title ?? name,
            Summary = summary?.Summary ?? string.Empty,
            TasksCompleted = progress?.Completed,
            TasksTotal = progress?.Total,
            HasProposalFile = summary?.HasProposalFile ?? false,
            Files = summary?.Files.ToList() ?? new List<string>(),
            NotImportableReason = importability == OpenSpecChangeImportability.NotImportable
                ? NotImportableReasonFor(name)
                : null
        };
    }

    /// <summary>
    /// A 120-character name gets the length message, while a shorter rejected name gets the generic
    /// one. This 100-character limit is written out here and is separate from
    /// MaxImportedTitleLength.
    /// </summary>
    private static string NotImportableReasonFor(string name)
    {
        if (name.Length > 100)
        {
            return $"The name is longer than {100} characters, so it cannot be a proposal name.";
        }

        return "The name cannot be a proposal name.";
    }

    /// <summary>
    /// Builds the proposalMetadataJson value carrying the targetRepositories, or null when
    /// the Project has none.
    /// </summary>
    private async Task<string?> ResolveTargetRepositoriesMetadataAsync(Project project)
    {
        // The resolver is asked with the mode string "write". An empty result means no metadata at
        // all, instead of an empty array.
        var resolution = await _selectAllRepositoryResolver.ResolveAsync(project, "write");
        if (resolution.Repositories.Count == 0)
        {
            return null;
        }

        // Produces, for example,
        // {"targetRepositories":[{"path":…,"name":…,"displayName":…,"accessType":…}]}. The
        // camelCase keys come from the names of the anonymous type's members.
        var repositoriesNode = JsonSerializer.SerializeToNode(
            resolution.Repositories
                .Select(repository => new
                {
                    path = repository.Path,
                    name = repository.Name,
                    displayName = repository.DisplayName,
                    accessType = repository.AccessType
                })
                .ToList());

        var metadataObject = new JsonObject
        {
            ["targetRepositories"] = repositoriesNode
        };

        return metadataObject.ToJsonString();
    }

    /// <summary>
    /// Imported and AlreadyLinked map to their own status strings, and every other grain status
    /// becomes FAILED. A session response is built only when the grain returned a session.
    /// </summary>
    private static ImportOpenSpecChangeEntryDto MapImportEntry(ProposalImportEntryResult entry)
    {
        var status = entry.Status switch
        {
            ProposalImportEntryStatus.Imported => "IMPORTED",
            ProposalImportEntryStatus.AlreadyLinked => "ALREADY_LINKED",
            _ => "FAILED"
        };

        return new ImportOpenSpecChangeEntryDto
        {
            Name = entry.ProposalName,
            Status = status,
            Session = entry.Session is null
                ? null
                : SessionCreationSupport.BuildCreateSessionResponse(entry.Session),
            Message = entry.Message
        };
    }

    /// <summary>
    /// Builds the result for a name decided locally. These results never carry a session.
    /// </summary>
    private static ImportOpenSpecChangeEntryDto Outcome(string name, string status, string message)
    {
        return new ImportOpenSpecChangeEntryDto
        {
            Name = name,
            Status = status,
            Message = message
        };
    }
}

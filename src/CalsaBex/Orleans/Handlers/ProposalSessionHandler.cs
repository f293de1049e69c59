/*
 * Drives proposal sessions through their stages. ProposalSessionHandlerDbService wraps a project
 * lookup so that it can run inside a unit of work. Before a message runs,
 * HandleStatusTransitionAsync maps its association type to a stage-entry call on the session and
 * reports whether anything changed. After the run, OnMessageCompletedAsync applies the matching
 * completion step: it validates proposal files after generation, and after archiving it refreshes
 * the project's Git snapshot and may record an achievement. Messages carrying a continuation skip
 * all stage logic in both methods. Services are resolved from the injected IServiceProvider at the
 * moment they are needed.
 */
using CalsaBex.DomainServices;
using CalsaBex.DomainServices.Models;
using ValidationResult = CalsaBex.DomainServices.Models.ValidationResult;
using CalsaBex.Models;
using CalsaBex.Orleans.Models;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.DependencyInjection;
using CalsaBex.ClaudeHelper.Services;
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Dto;
using System.Text.Json;
using Orleans;
using Volo.Abp.Domain.Services;

namespace CalsaBex.Orleans.Handlers;

/// <summary>
/// Proposal-session message handler that orchestrates the proposal workflow stages.
/// </summary>
[AutoConstructor]
internal partial class ProposalSessionHandlerDbService : DomainService
{
    /// <summary>
    /// Assigned by the constructor generated for the AutoConstructor attribute, since the partial
    /// class declares none itself.
    /// </summary>
    private readonly IProjectRepository _projectRepository;

    /// <summary>
    /// Yields null when no project has the given id;
    /// TryEmitMonoSpecArchiveAutoCommitAchievementAsync treats that as a reason to stop.
    /// </summary>
    internal async Task<Project?> FindProjectAsync(ProjectId projectId) =>
        await _projectRepository.FindAsync(projectId);
}

internal class ProposalSessionHandler : ISessionHandler
{
    private readonly ILogger _logger;
    /// <summary>
    /// Every resolution uses GetRequiredService, which throws when a service is not registered; the
    /// helpers below catch that where they catch everything else.
    /// </summary>
    private readonly IServiceProvider _serviceProvider;
    private readonly Func<SessionId, Task> _onSessionUpdated;
    /// <summary>
    /// Invoked only after a ProposalGeneration run whose file validation reports IsValid false.
    /// </summary>
    private readonly Func<SessionId, ValidationResult, Task> _onProposalValidationFailed;

    public ProposalSessionHandler(
        ILogger logger,
        IServiceProvider serviceProvider,
        Func<SessionId, Task> onSessionUpdated,
        Func<SessionId, ValidationResult, Task> onProposalValidationFailed)
    {
        _logger = logger;
        _serviceProvider = serviceProvider;
        _onSessionUpdated = onSessionUpdated;
        _onProposalValidationFailed = onProposalValidationFailed;
    }

    public async Task<int> ProcessMessageAsync(
        PendingMessage message,
        IAsyncEnumerable<SessionMessage> responseStream,
        Func<SessionMessage, Task> processSessionMessageAsync,
        CancellationToken token)
    {
        var totalChunks = 0;
        await foreach (var sessionMessage in responseStream.WithCancellation(token))
        {
            totalChunks++;
            await processSessionMessageAsync(sessionMessage);
        }
        return totalChunks;
    }

    /// <summary>
    /// Awaits nothing, so exceptions from session methods or an unknown association type surface as
    /// a faulted task. Returns true only when a session method was called. For example, a
    /// ProposalExecution message on an Executing session returns false, and on any other status it
    /// calls ApproveForExecution and returns true.
    /// </summary>
    public async Task<bool> HandleStatusTransitionAsync(Session session, PendingMessage message)
    {
        // Continuation prompts are never a user stage submission, so they must not
        // move the session between stages.
        if (message.Continuation != null)
        {
            return false;
        }

        var hasStateChanged = false;

        switch (message.AssociationType)
        {
            case MessageAssociationType.None:
                // Both blocks can run in one call: Cancel may leave the session Completed or
                // Archived, and the next check then starts a new execution.
                if (session.Status == SessionStatus.WaitingForReply)
                {
                    session.Cancel();
                    _logger.LogInformation(
                        "Proposal session {SessionId} settled from WaitingForReply to {SettledStatus} before the queued message",
                        session.Id.Value,
                        session.Status);
                    hasStateChanged = true;
                }
                if (session.Status == SessionStatus.Completed || session.Status == SessionStatus.Archived)
                {
                    var oldStatus = session.Status;
                    session.StartNewExecution();
                    _logger.LogInformation(
                        "Proposal session {SessionId} transitioned from {OldStatus} to Executing",
                        session.Id.Value,
                        oldStatus);
                    hasStateChanged = true;
                }
                break;

            // Annotation messages always return false here.
            case MessageAssociationType.Annotation:
                // Annotations revise the proposal in review; the session stays where it is.
                break;

            case MessageAssociationType.ProposalGeneration:
                // Skip state transition if already in Openspecing state
                if (session.Status == SessionStatus.Openspecing)
                {
                    break;
                }
                session.SubmitForOpenspec();
                hasStateChanged = true;
                break;

            case MessageAssociationType.ProposalExecution:
                // Skip state transition if already in Executing state
                if (session.Status == SessionStatus.Executing)
                {
                    break;
                }
                session.ApproveForExecution();
                hasStateChanged = true;
                break;

            case MessageAssociationType.ProposalArchive:
                // Skip state transition if already in Archiving state
                if (session.Status == SessionStatus.Archiving)
                {
                    break;
                }
                session.Archiving();
                hasStateChanged = true;
                break;

            default:
                throw new ArgumentOutOfRangeException(
                    $"Unknown association type: {message.AssociationType}");
        }

        return hasStateChanged;
    }

    /// <summary>
    /// Steps run in a fixed order: continuation first, then a lingering WaitingForReply, then the
    /// association-specific completion. Returns false only when generation validation fails, and
    /// the update callback is awaited on every path that returns normally.
    /// </summary>
    public async Task<bool> OnMessageCompletedAsync(
        Session session,
        PendingMessage message,
        int totalChunks)
    {
        // A message carrying a continuation settles the session to the
        // continuation's SettledStatus once its run has ended.
        var continuation = message.Continuation;
        if (continuation is not null)
        {
            // SetStatus is skipped when the status already matches, but the update callback still
            // fires.
            if (session.Status != continuation.SettledStatus)
            {
                session.SetStatus(continuation.SettledStatus);
            }

            await _onSessionUpdated(session.Id);
            return true;
        }

        // A session still in WaitingForReply when the run has finished must leave that
        // state, otherwise it stays waiting on an input that can never arrive.
        if (session.Status == SessionStatus.WaitingForReply)
        {
            // Returning here skips the association switch below, so no completion step such as
            // CompleteOpenspec or Archived runs for this message.
            session.Cancel();
            _logger.LogInformation(
                "Proposal session {SessionId} settled from WaitingForReply to {NewStatus} when its run ended",
                session.Id.Value,
                session.Status);
            await _onSessionUpdated(session.Id);
            return true;
        }

        var validationPassed = true;

        switch (message.AssociationType)
        {
            case MessageAssociationType.None:
                // An unassociated message completes execution only from Executing; any other
                // status is left as it is.
                if (session.Status == SessionStatus.Executing)
                {
                    session.SetExecutionCompleted();
                    _logger.LogInformation(
                        "Proposal session {SessionId} transitioned from Executing to {NewStatus}",
                        session.Id.Value,
                        session.Status);
                }
                break;

            case MessageAssociationType.Annotation:
                break;

            case MessageAssociationType.ProposalGeneration:
                // The Openspec stage is completed before validation, so a failed validation still
                // leaves the session out of Openspecing; failure is reported only through
                // the callback and the return value.
                session.CompleteOpenspec();

                // When either value is missing, validation is skipped entirely, and the method
                // still returns true with no failure callback.
                if (string.IsNullOrEmpty(session.ProposalName) || string.IsNullOrEmpty(session.WorkingDirectory))
                {
                    _logger.LogWarning(
                        "Cannot validate proposal files: ProposalName or WorkingDirectory is null for session {SessionId}",
                        session.Id.Value);
                    break;
                }

                var validationResult = await ValidateProposalFilesAsync(session);
                if (!validationResult.IsValid)
                {
                    _logger.LogWarning(
                        "Proposal validation failed for session {SessionId}: {MissingFiles}",
                        session.Id.Value,
                        string.Join(", ", validationResult.MissingFiles));

                    // The failure callback is awaited before the general update callback at the
                    // end of the method.
                    await _onProposalValidationFailed(session.Id, validationResult);
                    validationPassed = false;
                }
                break;

            case MessageAssociationType.ProposalExecution:
                session.SetExecutionCompleted();
                break;

            case MessageAssociationType.ProposalArchive:
                // Archived is set before the two follow-ups. Both catch and log every exception
                // themselves, so neither can stop the update callback below.
                session.Archived();
                await RefreshProjectGitSnapshotAfterProposalArchiveAsync(session);
                await TryEmitMonoSpecArchiveAutoCommitAchievementAsync(session, message.QueuedAt);
                break;

            default:
                throw new ArgumentOutOfRangeException(
                    $"Unknown association type: {message.AssociationType}");
        }

        await _onSessionUpdated(session.Id);
        return validationPassed;
    }

    private async Task<ValidationResult> ValidateProposalFilesAsync(Session session)
    {
        // The null-forgiving operators below rely on the check in OnMessageCompletedAsync that
        // both values are non-empty.
        var validationService = _serviceProvider.GetRequiredService<OpenSpecValidationService>();
        return await validationService.ValidateProposalFiles(
            session.ProposalName!,
            session.WorkingDirectory!);
    }

    /// <summary>
    /// Gated by the monitoring policy: when automatic work is not admitted, the method returns
    /// without refreshing or logging. RefreshFailed and PreservedStaleSnapshot outcomes log
    /// warnings, any other outcome logs information, and exceptions are logged rather than
    /// rethrown.
    /// </summary>
    private async Task RefreshProjectGitSnapshotAfterProposalArchiveAsync(Session session)
    {
        try
        {
            var monitoringPolicy = _serviceProvider.GetRequiredService<IProjectGitMonitoringPolicy>();
            // Initialization is awaited before TryAdmitAutomaticWork so that the admission check
            // runs on an initialized policy.
            await monitoringPolicy.EnsureInitializedAsync();
            if (!monitoringPolicy.TryAdmitAutomaticWork(out _))
            {
                return;
            }

            var grainFactory = _serviceProvider.GetRequiredService<IGrainFactory>();
            var result = await grainFactory.GetProjectGitGrain(session.ProjectId).RefreshAsync(
                null,
                reason: "proposal_archive_completed");

            if (result.Outcome == ProjectGitCacheOutcome.RefreshFailed)
            {
                _logger.LogWarning(
                    "Proposal archive completed for session {SessionId}, but project Git refresh failed. ProjectId={ProjectId} Failure={FailureMessage}",
                    session.Id.Value,
                    session.ProjectId.Value,
                    result.FailureMessage);
                return;
            }

            if (result.Outcome == ProjectGitCacheOutcome.PreservedStaleSnapshot)
            {
                _logger.LogWarning(
                    "Proposal archive completed for session {SessionId}; project Git refresh preserved a stale snapshot. ProjectId={ProjectId} Failure={FailureMessage}",
                    session.Id.Value,
                    session.ProjectId.Value,
                    result.FailureMessage);
                return;
            }

            _logger.LogInformation(
                "Proposal archive completed for session {SessionId}; project Git snapshot refreshed. ProjectId={ProjectId} Outcome={Outcome}",
                session.Id.Value,
                session.ProjectId.Value,
                result.Outcome);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(
                ex,
                "Proposal archive completed for session {SessionId}, but project Git refresh threw an exception. ProjectId={ProjectId}",
                session.Id.Value,
                session.ProjectId.Value);
        }
    }

    /// <summary>
    /// Records an achievement only when every gate passes: the project exists with a non-blank
    /// path, its MonoSpecs config exists with both IsMonoSpecs and CommitWhenArchive set, and the
    /// repository has a commit since the archive message was queued. A missing config returns
    /// silently, while an invalid config logs at debug level.
    /// </summary>
    private async Task TryEmitMonoSpecArchiveAutoCommitAchievementAsync(
        Session session,
        DateTime archiveQueuedAt)
    {
        try
        {
            // The lookup runs through RunInUoWAsync, which resolves the db service, so the
            // repository is used within a unit of work.
            var project = await _serviceProvider.RunInUoWAsync(async (ProposalSessionHandlerDbService dbService) =>
                await dbService.FindProjectAsync(session.ProjectId));
            if (project is null || string.IsNullOrWhiteSpace(project.Path))
            {
                return;
            }

            var monoSpecsService = _serviceProvider.GetRequiredService<IMonoSpecsService>();
            MonoSpecsConfigDto config;
            try
            {
                config = await monoSpecsService.GetConfigAsync(project.Path);
                if (!config.IsMonoSpecs || !config.CommitWhenArchive)
                {
                    return;
                }
            }
            catch (MonoSpecsConfigNotFoundException)
            {
                return;
            }
            catch (MonoSpecsConfigInvalidException ex)
            {
                _logger.LogDebug(
                    ex,
                    "MonoSpecs archive auto-commit achievement was skipped because the configuration is invalid. SessionId={SessionId}",
                    session.Id.Value);
                return;
            }

            if (!MonoSpecArchiveCommitProbe.HasCommitSince(
                    project.Path,
                    MonoSpecArchiveCommitProbe.AsUtc(archiveQueuedAt)))
            {
                return;
            }

            // The "." repository id appears in both the dedupe key and the metadata.
            const string repositoryId = ".";
            var grainFactory = _serviceProvider.GetRequiredService<IGrainFactory>();
            var achievementGrain = grainFactory.GetDailyAchievementGrain();
            // The dedupe key joins the action name, the project id in hyphenated D format, ".",
            // and the session id. Repeated attempts for the same session therefore produce the
            // same key.
            await achievementGrain.ApplyAchievementEventAsync(new AchievementEventRequest
            {
                SourceAction = "monospec.archive-auto-committed",
                SourceDedupeKey = $"monospec.archive-auto-committed:{session.ProjectId.Value:D}:{repositoryId}:{session.Id.Value}",
                OccurredAtUtc = DateTime.UtcNow,
                ProjectId = session.ProjectId.Value.ToString("D"),
                RepositoryId = repositoryId,
                SessionId = session.Id.Value,
                MetadataJson = JsonSerializer.Serialize(new Dictionary<string, string>
                {
                    ["source"] = "proposal-archive-root-commit",
                    ["isMonoSpecs"] = "true",
                    ["repositoryId"] = repositoryId,
                    ["sessionId"] = session.Id.Value
                })
            });
        }
        catch (Exception ex)
        {
            // Every failure in this method, including from the grain call, ends here, so archive
            // completion never fails because of the achievement.
            _logger.LogWarning(
                ex,
                "MonoSpecs archive auto-commit achievement could not be evaluated. SessionId={SessionId}",
                session.Id.Value);
        }
    }
}

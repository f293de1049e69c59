/*
 * Reads and writes session, hero, project and message data on behalf of a session grain, mostly
 * through repositories and a structured-message domain service. Conversation title optimization
 * runs as a begin, apply or fail lifecycle stored in session metadata. Each step passes a
 * side-effect-free decision delegate to WriteTitleOptimizationAsync, which loads the session, runs
 * the delegate and writes title plus metadata only if both still match what was read, retrying up
 * to three times. AddUserMetadataAsync follows the same compare-and-write loop with its own limit.
 * The hero snapshot methods deserialize stored configuration JSON and resolve persona file paths
 * against the active save config root, falling back to inline text when no usable file is found.
 * Most remaining methods are single find, modify and update round trips; some throw
 * BusinessException for a missing session, while others return null or false.
 */
using TallaTia.Libs.Core;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using CalsaBex.Models;
using CalsaBex.SignalR;
using Volo.Abp;
using Volo.Abp.Domain.Services;
using CalsaBex.DomainServices;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Application.Services;
using DomainSession = CalsaBex.DomainServices.Session;
using DomainSessionMessage = CalsaBex.DomainServices.SessionMessage;
using DomainProject = CalsaBex.DomainServices.Project;
using DomainHero = CalsaBex.DomainServices.Hero;

namespace CalsaBex.Orleans;

/// <summary>
/// Handles direct database operations for session grain methods.
/// </summary>
[AutoConstructor]
internal partial class SessionGrainDbService : DomainService
{
    /// <summary>
    /// Number of read, decide and conditional-write rounds WriteTitleOptimizationAsync makes before
    /// it throws InvalidOperationException; each round reloads the session.
    /// </summary>
    private const int TitleOptimizationWriteAttempts = 3;
    /// <summary>
    /// Attempt limit for the reload, merge and conditional-write loop in AddUserMetadataAsync.
    /// </summary>
    private const int UserMetadataWriteAttempts = 3;

    /// <summary>
    /// Web defaults match camelCase JSON property names case-insensitively; both hero configuration
    /// deserializations share this instance.
    /// </summary>
    private static readonly JsonSerializerOptions DbJsonOptions = new(JsonSerializerDefaults.Web);

    private readonly CalsaBex.DomainServices.ISessionRepository _sessionRepository;
    private readonly CalsaBex.DomainServices.ISessionStateRecordRepository _sessionStateRecordRepository;
    private readonly CalsaBex.DomainServices.IProjectRepository _projectRepository;
    private readonly CalsaBex.DomainServices.IHeroRepository _heroRepository;
    /// <summary>
    /// Read only by SaveLayoutResolver.Resolve to find the active save config root that persona
    /// paths must stay inside.
    /// </summary>
    private readonly IConfiguration _configuration;
    private readonly CalsaBex.DomainServices.IStructuredMessageDomainService _structuredMessageDomainService;
    /// <summary>
    /// Used only by CreateUserMessageAsync to push a newly created message to the session's
    /// subscribers.
    /// </summary>
    private readonly CalsaBex.SignalR.IMessageService _messageService;
    private readonly ILogger<SessionGrainDbService> _logger;

    /// <summary>
    /// Finalizes the conversation title optimization request before the actor sends a provider request.
    /// </summary>
    internal async Task<ConversationTitleOptimizationDispatchPlan?> TryBeginConversationTitleOptimizationAsync(
        SessionId sessionId,
        DomainSessionMessage userMessage)
    {
        // SessionGrainGetAsync throws BusinessException "PCode.Session.NotFound" for a missing
        // session, so the begin step throws rather than returning null in that case.
        var botSession = await SessionGrainGetAsync(sessionId);
        if (botSession.Type != SessionType.Chat)
        {
            return null;
        }

        // These two early returns write nothing, so non-chat or ineligible sessions keep their
        // metadata exactly as stored, unlike the skip branches below, which record a reason.
        if (!ConversationTitleOptimizationSessionMetadata.IsDispatchEligible(botSession.Metadata))
        {
            return null;
        }

        // The message list is loaded once, before the write loop, so every retry of the decision
        // sees the same user-message count.
        var messages = await _structuredMessageDomainService.GetSessionMessagesAsync(sessionId);
        var userMessages = messages
            .Where(message => message.Type == MessageType.User)
            .ToList();

        // Text comes from the passed-in message; ExtractMessageText keeps only non-blank text
        // blocks, so an image-only message yields an empty string and ends in the
        // "no-usable-candidate" skip.
        var firstUserMessage = ExtractMessageText(userMessage);

        return await WriteTitleOptimizationAsync<ConversationTitleOptimizationDispatchPlan?>(
            sessionId,
            current =>
            {
                // Every branch returns non-null Metadata, so each call that reaches the write loop
                // persists a lifecycle change; only the last branch hands the actor a plan to
                // send. For example, two stored user messages give a skip with
                // "not-first-user-message" and a null result.
                if (userMessages.Count != 1)
                {
                    return new TitleOptimizationDecision<ConversationTitleOptimizationDispatchPlan?>(
                        Result: null,
                        Title: null,
                        Metadata: ConversationTitleOptimizationSessionMetadata.MarkSkipped(
                            current.Metadata,
                            "not-first-user-message"));
                }

                if (string.IsNullOrWhiteSpace(firstUserMessage))
                {
                    return new TitleOptimizationDecision<ConversationTitleOptimizationDispatchPlan?>(
                        Result: null,
                        Title: null,
                        Metadata: ConversationTitleOptimizationSessionMetadata.MarkSkipped(
                            current.Metadata,
                            "no-usable-candidate"));
                }

                // Running state is tagged with the triggering message id, and the plan carries the
                // session id, its current title and the prompt text. A null Title keeps the stored
                // title unchanged.
                return new TitleOptimizationDecision<ConversationTitleOptimizationDispatchPlan?>(
                    Result: new ConversationTitleOptimizationDispatchPlan(
                        current.Id,
                        current.Title,
                        firstUserMessage),
                    Title: null,
                    Metadata: ConversationTitleOptimizationSessionMetadata.MarkRunning(
                        current.Metadata,
                        userMessage.Id.ToString()));
            });
    }

    /// <summary>
    /// Applies a provider title candidate only if the metadata-owned title lifecycle still allows it.
    /// </summary>
    internal Task<ConversationTitleOptimizationApplyResult> ApplyConversationTitleOptimizationResultAsync(
        SessionId sessionId,
        OptimizedTitleResponseDto optimizationResult)
    {
        // No whenMissing is passed, so a session deleted before the provider answer arrives makes
        // the write loop throw BusinessException "PCode.Session.NotFound".
        return WriteTitleOptimizationAsync(
            sessionId,
            session => DecideTitleApply(session, optimizationResult));
    }

    /// <summary>
    /// Decides how an optimized title candidate should be applied based on the session's metadata lifecycle.
    /// </summary>
    private static TitleOptimizationDecision<ConversationTitleOptimizationApplyResult> DecideTitleApply(
        DomainSession session,
        OptimizedTitleResponseDto optimizationResult)
    {
        // The parsed lifecycle, or null when the metadata holds none; it is used only to tell a
        // finished lifecycle apart and to carry a manual-rename reason into the skip.
        var snapshot = ConversationTitleOptimizationSessionMetadata.Read(session.Metadata);
        var candidate = optimizationResult.OptimizedTitle;

        var canApply = ConversationTitleOptimizationSessionMetadata.CanApplyOptimizedTitle(
            session.Metadata,
            session.Title);

        // Across all branches, PersistedWithoutChanges is true exactly when the decision carries
        // metadata to write, and Applied is true only when the title itself is replaced.
        if (!canApply)
        {
            // A lifecycle that is present but no longer running is left as it is.
            if (snapshot is not null && snapshot.Status != "running")
            {
                return new TitleOptimizationDecision<ConversationTitleOptimizationApplyResult>(
                    new ConversationTitleOptimizationApplyResult(PersistedWithoutChanges: false, Applied: false),
                    Title: null,
                    Metadata: null);
            }

            // Title ownership left the automatic flow; mark the lifecycle skipped without writing a title.
            var skippedMetadata = ConversationTitleOptimizationSessionMetadata.MarkSkipped(
                session.Metadata,
                snapshot?.Reason == "manual-rename"
                    ? "manual-rename"
                    : "title-ownership-changed");
            // When marking skipped yields text identical to the stored metadata, the decision
            // writes nothing and reports PersistedWithoutChanges false, which avoids a conditional
            // write that would change nothing.
            if (string.Equals(skippedMetadata, session.Metadata, StringComparison.Ordinal))
            {
                return new TitleOptimizationDecision<ConversationTitleOptimizationApplyResult>(
                    new ConversationTitleOptimizationApplyResult(PersistedWithoutChanges: false, Applied: false),
                    Title: null,
                    Metadata: null);
            }

            // Records the skip while leaving the title the user or another flow now owns.
            return new TitleOptimizationDecision<ConversationTitleOptimizationApplyResult>(
                new ConversationTitleOptimizationApplyResult(PersistedWithoutChanges: true, Applied: false),
                Title: null,
                Metadata: skippedMetadata);
        }

        // The candidate is judged against the current title and metadata of the freshly loaded
        // session, not the state seen when the request was dispatched.
        if (!ConversationTitleOptimizationSessionMetadata.IsCandidateUsable(
            session.Metadata,
            session.Title,
            candidate))
        {
            // An unusable candidate is recorded as skipped and the current title stays untouched.
            return new TitleOptimizationDecision<ConversationTitleOptimizationApplyResult>(
                new ConversationTitleOptimizationApplyResult(PersistedWithoutChanges: true, Applied: false),
                Title: null,
                Metadata: ConversationTitleOptimizationSessionMetadata.MarkSkipped(
                    session.Metadata,
                    "no-usable-candidate"));
        }

        // The trimmed text is both written as the title and recorded in the completed metadata.
        // For example, "  Fix login bug " becomes "Fix login bug" in both places, so later title
        // and metadata comparisons see identical text.
        var normalizedTitle = candidate.Trim();
        return new TitleOptimizationDecision<ConversationTitleOptimizationApplyResult>(
            new ConversationTitleOptimizationApplyResult(
                PersistedWithoutChanges: true,
                Applied: true),
            Title: normalizedTitle,
            Metadata: ConversationTitleOptimizationSessionMetadata.MarkCompleted(
                session.Metadata,
                normalizedTitle,
                optimizationResult.ScenarioSettings));
    }

    /// <summary>
    /// Records a provider failure in metadata without changing the visible title.
    /// </summary>
    internal Task<bool> MarkConversationTitleOptimizationFailedAsync(
        SessionId sessionId,
        string error)
    {
        // A missing session resolves to false through whenMissing instead of throwing, since there
        // is nothing left to mark.
        return WriteTitleOptimizationAsync(
            sessionId,
            session =>
            {
                // Returns true only when the failure mark changes the metadata text; if marking
                // leaves the document identical, nothing is written and the result is false.
                var updatedMetadata = ConversationTitleOptimizationSessionMetadata.MarkFailed(session.Metadata, error);
                if (!string.Equals(updatedMetadata, session.Metadata, StringComparison.Ordinal))
                {
                    return new TitleOptimizationDecision<bool>(
                        Result: true,
                        Title: null,
                        Metadata: updatedMetadata);
                }

                return new TitleOptimizationDecision<bool>(
                    Result: false,
                    Title: null,
                    Metadata: null);
            },
            whenMissing: () => false);
    }

    /// <summary>
    /// Runs a conditional title-metadata write through the optimistic write path.
    /// The decision delegate only inspects the current snapshot in memory, and a write
    /// conflict loads and decides again between attempts.
    /// </summary>
    /// <typeparam name="T">The result shape of the decision.</typeparam>
    private async Task<T> WriteTitleOptimizationAsync<T>(
        SessionId sessionId,
        Func<DomainSession, TitleOptimizationDecision<T>> decide,
        Func<T>? whenMissing = null)
    {
        // Each round reads fresh state, so decide can run up to three times. It must stay free of
        // side effects because results of discarded rounds are dropped.
        for (var attempt = 1; attempt <= TitleOptimizationWriteAttempts; attempt++)
        {
            var session = await _sessionRepository.FindAsync(sessionId);
            if (session is null)
            {
                if (whenMissing is not null)
                {
                    return whenMissing();
                }

                throw new BusinessException(
                    "PCode.Session.NotFound",
                    $"Session with ID '{sessionId.Value}' not found");
            }

            var decision = decide(session);
            // Null Metadata means the decision writes nothing, and its result is returned with no
            // database write at all.
            if (decision.Metadata is null)
            {
                return decision.Result;
            }

            // A null Title keeps the stored title. The title is still part of the conditional
            // write, so a concurrent rename makes the comparison fail and forces a re-decision.
            var updatedTitle = decision.Title ?? session.Title;
            // Updates the row only if both title and metadata still equal the values read at the
            // top of this round; false means another writer changed either one in between.
            if (await _sessionRepository.UpdateTitleAndMetadataIfUnchangedAsync(
                    sessionId,
                    session.Title,
                    session.Metadata,
                    updatedTitle,
                    decision.Metadata))
            {
                return decision.Result;
            }
            // Another writer changed the session row between the read and the conditional write; the retry
            // reloads and re-runs the decision against the current state.
        }

        // Reached only after all three rounds lost their conditional write; nothing from this call
        // has been persisted.
        throw new InvalidOperationException(
            $"Session '{sessionId.Value}' changed while its conversation title was being updated; the title step was not written. Retry the title optimization.");
    }

    /// <summary>
    /// string.Join never returns null, so callers get an empty string for messages without text.
    /// Only the joined result is trimmed; for example, blocks "Hello", "  " and "world " give
    /// "Hello\nworld".
    /// </summary>
    private static string? ExtractMessageText(DomainSessionMessage message)
    {
        return string.Join(
            "\n",
            message.ContentBlocks
                .OfType<TextContentBlock>()
                .Select(block => block.Text)
                .Where(text => !string.IsNullOrWhiteSpace(text)))
            .Trim();
    }

    /// <summary>
    /// Equatable result of a title-optimization write decision.
    /// Metadata is null when the decision writes nothing; Result is the value the API resolves to.
    /// </summary>
    private readonly record struct TitleOptimizationDecision<T>(
        T Result,
        string? Title,
        string? Metadata);

    /// <summary>
    /// Test-only constructor that supplies the persona save-config root without requiring the full application configuration graph.
    /// </summary>
    internal SessionGrainDbService(
        CalsaBex.DomainServices.ISessionRepository sessionRepository,
        CalsaBex.DomainServices.ISessionStateRecordRepository sessionStateRecordRepository,
        CalsaBex.DomainServices.IProjectRepository projectRepository,
        CalsaBex.DomainServices.IHeroRepository heroRepository,
        CalsaBex.DomainServices.IStructuredMessageDomainService structuredMessageDomainService,
        CalsaBex.SignalR.IMessageService messageService,
        Microsoft.Extensions.Logging.ILogger<SessionGrainDbService> logger)
        : this(
            sessionRepository,
            sessionStateRecordRepository,
            projectRepository,
            heroRepository,
            new ConfigurationBuilder()
                .AddInMemoryCollection(new Dictionary<string, string?>
                {
                    ["DataDir"] = Path.Combine(Path.GetTempPath(), "tallatia-core-tests", "data")
                })
                .Build(),
            structuredMessageDomainService,
            messageService,
            logger)
    {
    }

    /// <summary>
    /// Ensures a session's CessionId is initialized.
    /// </summary>
    internal async Task<DomainSession?> EnsureSessionInitializedAsync(SessionId sessionId)
    {
        // Returns null for a missing session instead of throwing, unlike SessionGrainGetAsync.
        var session = await _sessionRepository.FindAsync(sessionId);
        if (session == null)
        {
            return null;
        }

        // Both an absent CessionId and one whose HasUsableValue is false are replaced. The update
        // runs only then, so repeated calls after the first leave the row alone.
        if (!session.CessionId.HasValue || !session.CessionId.Value.HasUsableValue())
        {
            session.CessionId = CessionId.New();
            await _sessionRepository.UpdateAsync(session);
        }

        return session;
    }

    /// <summary>
    /// Gets a session by ID directly from the database.
    /// </summary>
    internal async Task<DomainSession> SessionGrainGetAsync(SessionId sessionId)
    {
        // Shared lookup for several methods below; a missing session always becomes
        // BusinessException "PCode.Session.NotFound".
        var session = await _sessionRepository.FindAsync(sessionId);
        if (session == null)
            throw new BusinessException(
                "PCode.Session.NotFound",
                $"Session with ID '{sessionId.Value}' not found");
        return session;
    }

    /// <summary>
    /// Reads the snapshot used to derive proposal-name corrections.
    /// </summary>
    internal Task<ProposalNameCorrectionSessionSnapshot?> GetProposalNameCorrectionSnapshotAsync(
        SessionId sessionId,
        CancellationToken cancellationToken = default)
    {
        // Passes the cancellation token through; a null result means the repository found no
        // snapshot.
        return _sessionRepository.GetProposalNameCorrectionSnapshotAsync(sessionId, cancellationToken);
    }

    /// <summary>
    /// Gets a project by ID directly from the database.
    /// </summary>
    internal async Task<DomainProject?> GetProjectAsync(ProjectId projectId)
    {
        return await _projectRepository.FindAsync(projectId);
    }

    /// <summary>
    /// Returns an empty list when the hero is missing or has blank configuration JSON. Otherwise
    /// each normalized trait gets its prompt path resolved against the save config tree, and inline
    /// prompt text is used where no file is usable.
    /// </summary>
    internal async Task<List<HeroTraitDto>> GetHeroTraitSnapshotAsync(HeroId heroId)
    {
        var hero = await _heroRepository.FindAsync(heroId);
        if (hero is null || string.IsNullOrWhiteSpace(hero.ConfigurationJson))
        {
            return [];
        }

        // Unlike DeserializeHeroConfiguration, there is no JsonException handler here, so
        // malformed configuration propagates to the caller.
        var config = JsonSerializer.Deserialize<HeroConfigurationDto>(hero.ConfigurationJson, DbJsonOptions);
        var traits = SessionSystemMessageCompiler.NormalizeTraits(config?.Traits);
        // Resolved once per call and shared by every trait in the loop.
        var layout = SaveLayoutResolver.Resolve(_configuration);
        foreach (var trait in traits)
        {
            // The scope text is used only in log messages, to identify which trait the path
            // belongs to.
            var normalizedPromptPath = NormalizePersonaPath(
                layout,
                trait.PromptPath,
                $"trait '{trait.Name}'",
                out var shouldFallbackToInlineSnapshot);
            // Overwritten even when the result is null, which clears a stored path that points
            // outside the tree or to a missing file.
            trait.PromptPath = normalizedPromptPath;
            if (shouldFallbackToInlineSnapshot)
            {
                // Runs only without a usable file, and null becomes an empty string, so a trait
                // that falls back always has a non-null Prompt.
                trait.Prompt = SessionSystemMessageCompiler.NormalizeSoul(trait.Prompt) ?? string.Empty;
            }
        }

        return traits;
    }

    /// <summary>
    /// Returns the inline soul and the resolved file path together, leaving the choice between them
    /// to the caller.
    /// </summary>
    internal async Task<(string? Content, string? FilePath)> GetHeroSoulSnapshotAsync(HeroId heroId)
    {
        var hero = await _heroRepository.FindAsync(heroId);
        if (hero is null)
        {
            return (null, null);
        }

        var layout = SaveLayoutResolver.Resolve(_configuration);
        var content = SessionSystemMessageCompiler.NormalizeSoul(hero.Soul);
        // The fallback flag is discarded because the inline content is returned in every case.
        var filePath = NormalizePersonaPath(
            layout,
            hero.SoulPath,
            $"hero {hero.Id.Value:D} SOUL",
            out _);
        return (content, filePath);
    }

    /// <summary>
    /// Turns a stored persona path into an absolute path that lies inside the active save config
    /// root and exists on disk, or null. The out flag tells callers whether to fall back to inline
    /// text.
    /// </summary>
    private string? NormalizePersonaPath(
        SaveLayout layout,
        string? persistedPath,
        string scope,
        out bool shouldFallbackToInline)
    {
        // Set to true first so every early return below signals the inline fallback; only a found
        // file clears it.
        shouldFallbackToInline = true;
        var normalizedPath = SessionSystemMessageCompiler.NormalizePersonaPath(persistedPath);
        if (normalizedPath is null)
        {
            return null;
        }

        // Relative paths are anchored at the save root and rooted paths are only normalized. For
        // example, "traits/a.md" with root "/data/save" becomes "/data/save/traits/a.md".
        var fullPath = Path.IsPathRooted(normalizedPath)
            ? Path.GetFullPath(normalizedPath)
            : Path.GetFullPath(normalizedPath, layout.ActiveSaveConfigRootPath);
        // Containment check: a path outside the root yields a relative path starting with "..",
        // such as "/etc/x" against "/data/save" giving "../../etc/x", or a rooted result when the
        // two share no common root.
        var relativePath = Path.GetRelativePath(layout.ActiveSaveConfigRootPath, fullPath);
        if (relativePath.StartsWith("..", StringComparison.Ordinal) || Path.IsPathRooted(relativePath))
        {
            _logger.LogWarning(
                "Ignoring persona path outside the active save config tree for {Scope}: {Path}",
                scope,
                persistedPath);
            return null;
        }

        // Existence is probed only for paths that passed containment; a missing file is logged
        // with its resolved full path.
        if (!File.Exists(fullPath))
        {
            _logger.LogWarning(
                "Persona path for {Scope} is missing and will fall back to inline snapshot if available: {Path}",
                scope,
                fullPath);
            return null;
        }

        shouldFallbackToInline = false;
        return fullPath;
    }

    /// <summary>
    /// Disabled heroes are treated the same as missing ones and yield null. The returned hero id
    /// comes from the built summary.
    /// </summary>
    internal async Task<ResolvedChatHero?> TryGetExecutableChatHeroAsync(HeroId heroId)
    {
        var hero = await _heroRepository.FindAsync(heroId);
        if (hero is null || !hero.IsEnabled)
        {
            return null;
        }

        var summary = BuildChatHeroSummary(hero);
        return new ResolvedChatHero(
            summary.HeroId,
            hero.ExecutorType,
            summary);
    }

    /// <summary>
    /// Sets the session status directly in the database.
    /// </summary>
    internal async Task<bool> SetSessionStatusAsync(
        SessionId sessionId,
        Action<DomainSession> setStatusAction)
    {
        var session = await _sessionRepository.FindAsync(sessionId);
        if (session == null)
            throw new BusinessException(
                "PCode.Session.NotFound",
                $"Session with ID '{sessionId.Value}' not found");

        // Captured before the caller's action runs, so the return value reports whether that
        // action flipped IsActive.
        var previousIsActive = session.IsActive;
        setStatusAction(session);
        await _sessionRepository.UpdateAsync(session);

        try
        {
            // Written after the session update. Any failure here, including a sessionId value that
            // is not a GUID, is caught and does not undo the status change or alter the result.
            await _sessionStateRecordRepository.RecordStateChangeAsync(Guid.Parse(sessionId.Value), session.Status, DateTime.UtcNow);
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Failed to record state change: {ex.Message}");
        }

        return previousIsActive != session.IsActive;
    }

    /// <summary>
    /// Sets whether the session is actively running or processing.
    /// </summary>
    internal async Task<bool> SetSessionActiveAsync(SessionId sessionId, bool isActive)
    {
        var session = await _sessionRepository.FindAsync(sessionId);
        if (session == null)
            throw new BusinessException(
                "PCode.Session.NotFound",
                $"Session with ID '{sessionId.Value}' not found");

        // The update is saved even when the value is unchanged; the result is true only on a real
        // flip, so setting true on an active session returns false.
        var previousIsActive = session.IsActive;
        session.SetIsActive(isActive);
        await _sessionRepository.UpdateAsync(session);

        return previousIsActive != isActive;
    }

    /// <summary>
    /// Updates a session's title, description, metadata, status and proposal name where given.
    /// </summary>
    internal async Task<DomainSession> UpdateSessionAsync(
        SessionId sessionId,
        SessionUpdateCommand command)
    {
        // Null command fields leave stored values untouched, so clearing a field takes a non-null
        // value such as an empty string; all changes are saved in one update.
        var session = await SessionGrainGetAsync(sessionId);
        if (command.Title != null)
        {
            session.Title = command.Title;
        }

        if (command.Description != null)
        {
            session.Description = command.Description;
        }

        if (command.Metadata != null)
        {
            session.Metadata = command.Metadata;
        }

        if (command.Status.HasValue)
        {
            // Status goes through the domain method SetStatus rather than a property assignment.
            session.SetStatus(command.Status.Value);
        }

        if (command.ProposalName != null)
        {
            session.ProposalName = command.ProposalName;
        }

        await _sessionRepository.UpdateAsync(session);
        return session;
    }

    /// <summary>
    /// Adds user metadata rows without shrinking or replacing other metadata namespaces.
    /// </summary>
    internal async Task AddUserMetadataAsync(
        SessionId sessionId,
        IReadOnlyDictionary<string, string> entries)
    {
        // A write conflict means another component changed the metadata between this read and
        // the conditional write. Reload and merge into the latest document a few times before failing.
        for (var attempt = 1; attempt <= UserMetadataWriteAttempts; attempt++)
        {
            // Reloaded on every attempt so new entries merge into the latest metadata document.
            var session = await SessionGrainGetAsync(sessionId);
            (var metadata, var changed, var error) = SessionUserMetadata.AddEntries(session.Metadata, entries);
            // A validation error from AddEntries is not a write conflict and is thrown at once,
            // without retrying.
            if (error is not null)
            {
                throw new BusinessException(
                    "PCode.Session.InvalidUserMetadata",
                    error);
            }

            // When AddEntries reports no change, nothing is written.
            if (!changed)
            {
                return;
            }

            // Compares only the metadata text read in this round; false means it changed in
            // between, and the loop reloads.
            if (await _sessionRepository.UpdateMetadataIfUnchangedAsync(
                    sessionId,
                    session.Metadata,
                    metadata))
            {
                return;
            }
        }

        // Thrown only after every attempt lost its conditional write; none of the entries were
        // added.
        throw new InvalidOperationException(
            $"Session '{sessionId.Value}' metadata kept changing; the user metadata entries were not added. Retry the request.");
    }

    /// <summary>
    /// Sets the proposal name for a session.
    /// </summary>
    internal async Task SetProposalNameAsync(SessionId sessionId, string proposalName)
    {
        // A single repository call; false is reported as the session not being found.
        var updated = await _sessionRepository.UpdateProposalNameAsync(sessionId, proposalName);
        if (!updated)
        {
            throw new BusinessException(
                "PCode.Session.NotFound",
                $"Session with ID '{sessionId.Value}' not found");
        }
    }

    /// <summary>
    /// Marks a session as completed.
    /// </summary>
    internal async Task<DomainSession> CompleteSessionAsync(SessionId sessionId)
    {
        var session = await SessionGrainGetAsync(sessionId);
        session.MarkAsCompleted();
        await _sessionRepository.UpdateAsync(session);
        return session;
    }

    /// <summary>
    /// Deletes a session.
    /// </summary>
    internal async Task DeleteSessionAsync(SessionId sessionId)
    {
        // Deletion goes straight to the repository, with no existence check in this method.
        await _sessionRepository.DeleteAsync(sessionId);
    }

    /// <summary>
    /// Starts manual description optimization.
    /// </summary>
    internal async Task<SessionStatus> StartManualDescriptionOptimizationAsync(SessionId sessionId)
    {
        // Uses GetAsync, so a missing session surfaces whatever that call raises. The returned
        // status must be passed back to the complete or recover step.
        var session = await _sessionRepository.GetAsync(sessionId);
        var previousStatus = session.StartManualDescriptionOptimization();
        await _sessionRepository.UpdateAsync(session);
        return previousStatus;
    }

    /// <summary>
    /// Completes manual description optimization.
    /// </summary>
    internal async Task<DomainSession> CompleteManualDescriptionOptimizationAsync(
        SessionId sessionId,
        string optimizedDescription,
        SessionStatus previousStatus)
    {
        var session = await _sessionRepository.GetAsync(sessionId);
        session.Description = optimizedDescription;
        // previousStatus comes from StartManualDescriptionOptimizationAsync; the new description
        // is set before the domain method runs.
        session.CompleteManualDescriptionOptimization(previousStatus);
        await _sessionRepository.UpdateAsync(session);
        return session;
    }

    /// <summary>
    /// Recovers manual description optimization after a timeout or provider failure.
    /// </summary>
    internal async Task<DomainSession?> RecoverManualDescriptionOptimizationAsync(
        SessionId sessionId,
        SessionStatus previousStatus)
    {
        var session = await _sessionRepository.FindAsync(sessionId);
        // Acts only while the status is still Optimizing, so recovery after completion, or for a
        // missing session, returns null and writes nothing.
        if (session == null || session.Status != SessionStatus.Optimizing)
        {
            return null;
        }

        session.RecoverManualDescriptionOptimization(previousStatus);
        await _sessionRepository.UpdateAsync(session);
        return session;
    }

    /// <summary>
    /// Checks if the proposal has been optimized.
    /// </summary>
    internal async Task<bool> IsProposalOptimizedAsync(SessionId sessionId)
    {
        var session = await _sessionRepository.FindAsync(sessionId);
        if (session == null) return false;

        // Counts as optimized when a proposal name exists or the description differs from the
        // chief complaint. For example, an empty name with a description equal to the complaint
        // gives false.
        return !string.IsNullOrEmpty(session.ProposalName) ||
               session.Description != session.ChiefComplaint;
    }

    /// <summary>
    /// Gets the session description.
    /// </summary>
    internal async Task<string?> GetSessionDescriptionAsync(SessionId sessionId)
    {
        var session = await _sessionRepository.FindAsync(sessionId);
        return session?.Description;
    }

    /// <summary>
    /// Gets the session chief complaint.
    /// </summary>
    internal async Task<string?> GetSessionChiefComplaintAsync(SessionId sessionId)
    {
        var session = await _sessionRepository.FindAsync(sessionId);
        return session?.ChiefComplaint;
    }

    /// <summary>
    /// Gets the session title.
    /// </summary>
    internal async Task<string?> GetSessionTitleAsync(SessionId sessionId)
    {
        var session = await _sessionRepository.FindAsync(sessionId);
        return session?.Title;
    }

    /// <summary>
    /// Gets the session proposal name.
    /// </summary>
    internal async Task<string?> GetSessionProposalNameAsync(SessionId sessionId)
    {
        var session = await _sessionRepository.FindAsync(sessionId);
        return session?.ProposalName;
    }

    /// <summary>
    /// Gets the session metadata.
    /// </summary>
    internal async Task<string?> GetSessionMetadataAsync(SessionId sessionId)
    {
        var session = await _sessionRepository.FindAsync(sessionId);
        return session?.Metadata;
    }

    /// <summary>
    /// Applies one complete proposal-optimization field bundle.
    /// </summary>
    internal async Task ApplyProposalOptimizationBundleAsync(
        SessionId sessionId,
        string title,
        string description,
        string proposalName,
        string metadata)
    {
        // Title, description and proposal name go through field-level repository updates, and
        // metadata is written last through a full entity load and update.
        await _sessionRepository.UpdateTitleAsync(sessionId, title);
        await _sessionRepository.UpdateDescriptionAsync(sessionId, description);
        await _sessionRepository.UpdateProposalNameAsync(sessionId, proposalName);

        var session = await _sessionRepository.GetAsync(sessionId);
        session.Metadata = metadata;
        await _sessionRepository.UpdateAsync(session);
    }

    /// <summary>
    /// Gets the session type.
    /// </summary>
    internal async Task<SessionType> GetSessionTypeAsync(SessionId sessionId, CancellationToken cancellationToken = default)
    {
        // The cancellation token is forwarded to the lookup; a missing session throws rather than
        // returning a default type.
        var session = await _sessionRepository.FindAsync(sessionId, cancellationToken: cancellationToken);
        if (session == null)
            throw new BusinessException(
                "PCode.Session.NotFound",
                $"Session with ID '{sessionId.Value}' not found");
        return session.Type;
    }

    /// <summary>
    /// Saves a structured session message through the domain service.
    /// </summary>
    internal async Task SaveStructuredMessageAsync(DomainSessionMessage message)
    {
        await _structuredMessageDomainService.SaveMessageAsync(message);
    }

    /// <summary>
    /// Gets a structured session message through the domain service.
    /// </summary>
    internal async Task<DomainSessionMessage?> GetStructuredMessageAsync(SessionId sessionId, Guid messageId)
    {
        return await _structuredMessageDomainService.GetMessageAsync(sessionId, messageId);
    }

    /// <summary>
    /// Gets structured session messages through the domain service.
    /// </summary>
    internal async Task<List<DomainSessionMessage>> GetStructuredSessionMessagesAsync(SessionId sessionId)
    {
        return await _structuredMessageDomainService.GetSessionMessagesAsync(sessionId);
    }

    /// <summary>
    /// Finds the current session status without throwing when the session is missing.
    /// </summary>
    internal async Task<SessionStatus?> FindSessionStatusAsync(SessionId sessionId)
    {
        var session = await _sessionRepository.FindAsync(sessionId);
        return session?.Status;
    }

    /// <summary>
    /// Updates persisted structured message metadata through the domain service.
    /// </summary>
    internal async Task<bool> UpdateStructuredMessageMetadataAsync(
        SessionId sessionId,
        Guid messageId,
        Dictionary<string, object?> metadata)
    {
        return await _structuredMessageDomainService.UpdateMessageMetadataAsync(sessionId, messageId, metadata);
    }

    internal async Task<DomainSessionMessage> CreateUserMessageAsync(
        SessionId sessionId,
        string content,
        MessageMode mode = MessageMode.Readonly,
        string? provider = null,
        Dictionary<string, object?>? metadata = null,
        IReadOnlyList<SessionMessageImageReference>? imageRefs = null)
    {
        // Content is always stored as Markdown; the other options pass through unchanged.
        var message = await _structuredMessageDomainService.CreateUserMessageAsync(
            sessionId,
            content,
            TextFormat.Markdown,
            metadata,
            mode,
            provider,
            imageRefs);
        // Broadcast happens only after the message is saved, and the saved message is returned to
        // the caller.
        await _messageService.SendToSessionAsync(sessionId, MessageStreamingDto.CreateSingle(MessagePayloadMapper.ToMessageResponseDto(message)));
        return message;
    }

    internal async Task SendInitializationUserMessageAsync(SessionId sessionId, string content)
        => await CreateUserMessageAsync(sessionId, content);

    internal async Task UpdateCessionIdAsync(SessionId sessionId, CessionId newCessionId)
    {
        var session = await _sessionRepository.FindAsync(sessionId);
        if (session == null)
        {
            throw new BusinessException(
                "PCode.Session.NotFound",
                $"Session with ID '{sessionId.Value}' not found");
        }

        // Replaces the value unconditionally, unlike EnsureSessionInitializedAsync, which only
        // fills an unusable one.
        session.CessionId = newCessionId;
        await _sessionRepository.UpdateAsync(session);
    }

    public async Task<ResolvedChatHero?> GetHeroChatHeroSummaryDtoAsync(string heroId)
    {
        // Guid.Parse throws FormatException for a non-GUID string; a missing or disabled hero
        // returns null.
        return await TryGetExecutableChatHeroAsync(HeroId.From(Guid.Parse(heroId)));
    }

    private static ChatHeroSummaryDto BuildChatHeroSummary(DomainHero hero)
    {
        // Malformed or blank configuration JSON becomes null here, so the summary falls back to
        // the hero's own fields.
        var configuration = DeserializeHeroConfiguration(hero.ConfigurationJson);
        var cliId = NormalizeSnapshotText(hero.CliEquipmentId);
        var modelId = NormalizeSnapshotText(hero.ModelEquipmentId);

        // Display names fall back in order. The CLI name uses the configured name, then the CLI
        // equipment id, then the executor type name; the model name uses the configured name, then
        // the model equipment id. Blank values count as absent.
        return new ChatHeroSummaryDto
        {
            HeroId = hero.Id.Value.ToString(),
            Name = hero.Name,
            Description = hero.Description,
            Icon = hero.Icon,
            ExecutorType = hero.ExecutorType,
            AgentCliId = cliId,
            AgentCliName = NormalizeSnapshotText(configuration?.Cli?.Name) ?? cliId ?? hero.ExecutorType.ToString(),
            AgentCliIcon = NormalizeSnapshotText(configuration?.Cli?.Icon),
            ModelId = modelId,
            ModelName = NormalizeSnapshotText(configuration?.Model?.Name) ?? modelId,
            ModelIcon = NormalizeSnapshotText(configuration?.Model?.Icon),
            SecondaryModelLabel = ResolveSecondaryModelLabel(hero, configuration)
        };
    }

    private static HeroConfigurationDto? DeserializeHeroConfiguration(string? configurationJson)
    {
        if (string.IsNullOrWhiteSpace(configurationJson))
        {
            return null;
        }

        try
        {
            return JsonSerializer.Deserialize<HeroConfigurationDto>(configurationJson, DbJsonOptions);
        }
        catch (JsonException)
        {
            // Treat malformed historical configuration as missing snapshot data so chat flows keep
            // the top-level Hero snapshot instead of failing.
            return null;
        }
    }

    /// <summary>
    /// Priority order: the "provider.model" additional setting, then hero.Model, then the model
    /// parameter "model". A blank value at the first two steps moves on to the next, and a blank at
    /// the last gives null.
    /// </summary>
    private static string? ResolveSecondaryModelLabel(DomainHero hero, HeroConfigurationDto? configuration)
    {
        // Comparing to true treats a null configuration or a null settings dictionary as no match.
        if (configuration?.AdditionalSettings?.TryGetValue("provider.model", out var providerModel) == true)
        {
            var normalizedProviderModel = NormalizeSnapshotText(providerModel);
            if (normalizedProviderModel is not null)
            {
                return normalizedProviderModel;
            }
        }

        var normalizedHeroModel = NormalizeSnapshotText(hero.Model);
        if (normalizedHeroModel is not null)
        {
            return normalizedHeroModel;
        }

        if (configuration?.Model?.Parameters?.TryGetValue("model", out var parameterModel) == true)
        {
            return NormalizeSnapshotText(parameterModel);
        }

        return null;
    }

    private static string? NormalizeSnapshotText(string? value)
    {
        // Trims and maps blank to null; for example, "  gpt " gives "gpt" and "   " gives null.
        var normalized = value?.Trim();
        return string.IsNullOrWhiteSpace(normalized) ? null : normalized;
    }

    /// <summary>
    /// Persists that this session should always fall back to the backend default target repository,
    /// bypassing the frontend-provided target repository scopes.
    /// </summary>
    internal async Task MarkTargetRepositoryScopeFallbackAsync(SessionId sessionId)
    {
        // Throws for a missing session. The marked metadata is saved through a plain update, not
        // the conditional write used for title and user metadata.
        var session = await SessionGrainGetAsync(sessionId);
        session.Metadata = TargetRepositoryScopeSessionMetadata.MarkFallback(session.Metadata);
        await _sessionRepository.UpdateAsync(session);
    }
}

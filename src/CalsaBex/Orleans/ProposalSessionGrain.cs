/*
 * Runs proposal-type sessions on top of a shared SessionRuntimeContext. User chat, generate,
 * execute and archive requests, and review annotations each become a pending message on the
 * context's state; the state is persisted with WriteStateAsync and the session status is then
 * moved on. Queued messages later pass through ResolveExecutionRouteAsync to pick a stage, hero
 * and executor, then PrepareExecutionAsync, then HandlePendingMessageAsync, which hands them to
 * the context together with a ProposalSessionHandler. InitializeProposalSessionAsync drives a
 * bundle optimization workflow across retry attempts and reports to the user. Static helpers build
 * repository-scope prompt text from session metadata JSON, annotation Markdown with fences that
 * cannot collide with their content, option snapshots, and a hashed dedupe key for review
 * achievement events.
 */
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Orleans.Runtime;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Application.Contracts.Localization;
using CalsaBex.Application.Services;
using CalsaBex.ClaudeHelper.Prompts;
using CalsaBex.DomainServices;
using CalsaBex.Models;
using CalsaBex.Orleans.Handlers;
using CalsaBex.Orleans.Models;
using CalsaBex.Telemetry;

namespace CalsaBex.Orleans;

/// <summary>
/// Proposal session Grain implementation.
/// Proposal sessions support execution and archive operations.
/// </summary>
internal sealed class ProposalSessionGrain : ISessionRuntimeComponent
{
    #region Fields

    /// <summary>
    /// Single source of state, services, logger, persistence and messaging for every operation
    /// here. The queue and stage maps changed below live in its State and stay in memory until
    /// WriteStateAsync is called.
    /// </summary>
    private SessionRuntimeContext _context;
    /// <summary>
    /// Created once in the constructor and passed to the context on every HandlePendingMessageAsync
    /// call, so every queued message of this session goes to the same handler instance.
    /// </summary>
    private readonly CalsaBex.Orleans.Handlers.ISessionHandler _handler;

    #endregion

    #region Constructor

    /// <summary>
    /// Initializes a new instance of the <see cref="ProposalSessionGrain"/> class.
    /// </summary>
    /// <param name="context">The session runtime context.</param>
    public ProposalSessionGrain(SessionRuntimeContext context)
    {
        _context = context;
        // The handler gets the context's logger and services plus two context callbacks.
        // Session-update broadcasts and proposal validation failure notices raised by the handler
        // therefore go back out through the context.
        _handler = new CalsaBex.Orleans.Handlers.ProposalSessionHandler(
            _context.Logger,
            _context.Services,
            _context.BroadcastSessionUpdatedAsync,
            _context.SendProposalValidationFailedNotificationAsync);
    }

    #endregion

    #region Properties

    /// <summary>
    /// Gets the session type.
    /// </summary>
    public SessionType SessionType => SessionType.Proposal;

    #endregion

    #region ISessionRuntimeComponent Implementation

    public async Task SendChatMessageAsync(
        string content,
        MessageMode mode,
        Dictionary<string, string>? metadata = null,
        bool interactiveUserInput = false)
    {
        // State must be loaded before State.SessionId and State.PendingMessages are read below.
        await _context.EnsureStateInitializedAsync();

        // Status is read from the database inside a unit of work, so the routing decision below
        // follows the persisted status rather than any cached copy.
        var session = await _context.RunInUoWAsync<SessionGrainDbService, CalsaBex.DomainServices.Session>(
            async s => await s.SessionGrainGetAsync(_context.State.SessionId));

        // Check if this is an annotation during review or execution
        if (session.Status == SessionStatus.Reviewing ||
            session.Status == SessionStatus.Openspecing)
        {
            // Used only for the log text; the branch condition guarantees one of the two values.
            var statusText = session.Status == SessionStatus.Reviewing ? "Reviewing" : "Openspecing";
            _context.Logger.LogInformation(
                "Session {SessionId} is in {Status} phase, automatically treating message as Annotation",
                _context.State.SessionId.Value,
                statusText);

            // An empty file list means BuildAnnotationsMarkdown emits only the Global Prompt
            // section built from the chat text.
            await ProcessAnnotationsAsync(new AnnotationSubmissionDto
            {
                GlobalPrompt = content,
                Files = new List<FileAnnotationDto>()
            });
            // Returning here skips the enqueue below. ProcessAnnotationsAsync enqueues its own
            // Annotation message and writes state, and it reports its own failures instead of
            // throwing them.
            return;
        }

        // In Proposal sessions, only readonly and edit modes are allowed
        // (edit mode = refinement request from user)
        metadata = await AppendProviderErrorAutoRetryMetadataAsync(metadata);
        // Any mode other than Readonly or Edit throws before the queue is touched, so a rejected
        // message leaves state unchanged. Metadata has already been replaced by a case-insensitive
        // copy, so the caller's dictionary is not shared with the queued message.
        var pendingMessage = mode switch
        {
            MessageMode.Readonly => PendingMessage.ReadonlyWithAssociation(
                content,
                MessageAssociationType.None,
                metadata: metadata),
            MessageMode.Edit => PendingMessage.EditWithAssociation(
                content,
                MessageAssociationType.None,
                metadata: metadata),
            _ => throw new ArgumentException($"Invalid message mode: {mode}")
        };

        // The enqueue changes only in-memory state; WriteStateAsync below persists it.
        _context.State.PendingMessages.Enqueue(pendingMessage);
        _context.Logger.LogInformation(
            "Enqueued message for proposal session {SessionId}, count: {Count}, mode: {Mode}, association: {Association}",
            _context.State.SessionId.Value,
            _context.State.PendingMessages.Count,
            mode,
            pendingMessage.AssociationType);

        // Persists the queue so the message is kept even if the runtime stops before it is
        // processed.
        await _context.WriteStateAsync();
    }

    public async Task<SessionExecutionRoute?> ResolveExecutionRouteAsync(
        CalsaBex.DomainServices.Session session,
        PendingMessage pendingMessage,
        CancellationToken token)
    {
        // Derives the proposal stage from the message association, session type, current status
        // and the status before it. A null key means no proposal stage applies to this message.
        var stageKey = SessionExecutorSelectionResolver.ResolveStageKey(
            pendingMessage.AssociationType,
            session.Type,
            session.Status,
            SessionRuntimeState.ResolvePreviousStatusForResponse(session));
        // Resolves the hero for the stage. When a stage key exists but no hero can run it, this
        // call has already sent the no-executable-hero notice.
        var runtimeStageSelection = await ResolveRuntimeStageSelectionAsync(
            stageKey,
            pendingMessage,
            session.Id,
            token);
        // Returns without a second notice, since ResolveRuntimeStageSelectionAsync already sent
        // one.
        if (stageKey is not null && runtimeStageSelection is null)
        {
            return null;
        }

        // State is written only when UpdateStageHeroSelectionMap reports that the map changed,
        // which avoids a storage write for each message that keeps the same hero.
        if (stageKey is { } key
            && runtimeStageSelection is not null
            && _context.UpdateStageHeroSelectionMap(key, runtimeStageSelection))
        {
            await _context.WriteStateAsync(token);
        }

        var executorType = runtimeStageSelection?.ExecutorType;
        // ExecutorType is read as non-nullable on selections elsewhere in this class, so this is
        // null exactly when no selection exists. That includes a null stage key, which is reported
        // here because ResolveRuntimeStageSelectionAsync sends nothing for that case. In effect a
        // route is produced only for messages that map to a stage with a runnable hero.
        if (executorType is null)
        {
            var errorMessage = MessageCompletedDto.Create(session.Id, 0);
            errorMessage.Error = "no-executable-hero";
            await _context.MessageService.SendToSessionAsync(session.Id, errorMessage);
            return null;
        }

        // Falls back to the hero id carried by the pending message when the selection has none,
        // and to the "stage-hero" source label when the selection has no source.
        var resolvedHeroId = runtimeStageSelection?.HeroId ?? SessionGrain.ResolveHeroIdFromPendingMessage(pendingMessage);
        var selectionSource = runtimeStageSelection?.SelectionSource ?? "stage-hero";
        var heroSnapshot = await _context.ResolveProposalExecutionHeroSnapshotAsync(runtimeStageSelection, stageKey);
        // The route carries everything PrepareExecutionAsync and the handler need: executor,
        // selection source, stage, hero id and hero snapshot.
        return new SessionExecutionRoute(executorType.Value, selectionSource, stageKey, resolvedHeroId, heroSnapshot);
    }

    public async Task PrepareExecutionAsync(
        CalsaBex.DomainServices.Session session,
        PendingMessage pendingMessage,
        SessionExecutionRoute route,
        CancellationToken token)
    {
        // A message that carries a continuation returns before the phase rotation and the stage
        // executor update below.
        if (pendingMessage.Continuation is not null)
        {
            return;
        }

        // Only associations that mark entry into a major proposal phase rotate the phase execution
        // context, and the route's executor type is passed along with the phase key.
        if (SessionExecutorSelectionResolver.TryResolveProposalMajorPhaseEntry(pendingMessage.AssociationType, out var phaseKey))
        {
            await _context.RotateProposalPhaseExecutionContextAsync(phaseKey, route.ExecutorType, token);
        }

        // Records which executor served this stage; the state is persisted only when the map
        // actually changed.
        var stageUpdated = _context.UpdateStageExecutorMap(route.StageKey, route.ExecutorType);
        if (stageUpdated)
        {
            await _context.WriteStateAsync(token);
        }
    }

    /// <summary>
    /// Initializes proposal generation in background.
    /// </summary>
    public async Task<bool> InitializeProposalSessionAsync(ProposalSessionInitializationCommand command)
    {
        // Returns true when the session was already optimized or the bundle passed validation. A
        // failed or invalid non-final attempt sets shouldRetry, and then the finally block sends
        // no completion notice. As a result the frontend gets exactly one completion notice for
        // the outcome of the final attempt, or for an earlier success.
        await _context.EnsureStateInitializedAsync();

        // Fallback used if GetEffectiveAILanguageAsync throws, so the failure message and the
        // finally block's error text still have a locale to render with.
        var locale = "en-US";
        // Set only when the final attempt throws. It makes the completion notice carry an error
        // text.
        var sendErrorResponse = false;
        var success = false;
        // Decides whether the finally block stays silent. It is true only for a failed or invalid
        // attempt that is not the final one.
        var shouldRetry = false;

        // The outer try exists only for its finally block; every exception from the work is
        // handled by the inner catch.
        try
        {
            try
            {
                locale = await _context.GetEffectiveAILanguageAsync();

                // Step 1: Check if already optimized (Orleans state)
                if (await _context.IsProposalOptimizedAsync())
                {
                    _context.Logger.LogInformation(
                        "Session {SessionId} already optimized, skipping proposal initialization",
                        command.SessionId);
                    // An already optimized session counts as success and its status is left as it
                    // is. shouldRetry stays false, so a completion notice is still sent.
                    success = true;
                }
                else
                {
                    // Status is set to Init at the start of each attempt, and every path below
                    // sets it back to Drafting.
                    await _context.UpdateSessionAsync(new SessionUpdateCommand { Status = SessionStatus.Init });

                    // The optimizing notice is posted only on the first attempt, so retries do not
                    // repeat it in the conversation.
                    if (command.Attempt == 1)
                    {
                        await SendInitializationUserMessageAsync(
                            command.SessionId,
                            SessionUserMessages.ProposalOptimizing(locale));
                    }

                    var bundleWorkflowService = _context.Services.GetRequiredService<ProposalOptimizationBundleWorkflowService>();
                    // A non-blank metadata snapshot on the command is used as given; only a blank
                    // snapshot causes a database read. A null result from either source is sent as
                    // an empty string.
                    var sessionMetadata = string.IsNullOrWhiteSpace(command.SessionMetadataSnapshot)
                        ? await _context.RunInUoWAsync(
                            async (SessionGrainDbService dbService) => await dbService.GetSessionMetadataAsync(command.SessionId))
                        : command.SessionMetadataSnapshot;
                    // A blank correlation id is replaced with a new GUID in "N" format, which is
                    // 32 hex digits without hyphens; otherwise it is trimmed. When no original
                    // chief complaint is supplied, the chief complaint itself is used.
                    var request = new ProposalOptimizationExecutionRequest(
                        command.SessionId,
                        sessionMetadata ?? string.Empty,
                        string.IsNullOrWhiteSpace(command.CorrelationId)
                            ? Guid.NewGuid().ToString("N")
                            : command.CorrelationId.Trim(),
                        Source: "initialization",
                        Request: new ProposalOptimizationBundleRequestDto
                        {
                            Title = command.Title,
                            Description = command.ChiefComplaint,
                            ProjectPath = command.ProjectPath,
                            IsDefaultTitle = command.IsDefaultTitle,
                            OriginalChiefComplaint = command.OriginalChiefComplaint ?? command.ChiefComplaint,
                            ProposalContentLanguage = command.ProposalContentLanguage
                        });

                    // The workflow is given a callback that writes the applied title, description,
                    // proposal name and metadata to the session in its own unit of work whenever
                    // the workflow invokes it with an applied state.
                    var bundleResponse = await bundleWorkflowService.ExecuteAsync(
                        request,
                        async appliedState =>
                        {
                            await _context.RunInUoWAsync(async (SessionGrainDbService dbService) =>
                            {
                                await dbService.ApplyProposalOptimizationBundleAsync(
                                    command.SessionId,
                                    appliedState.Title,
                                    appliedState.Description,
                                    appliedState.ProposalName,
                                    appliedState.Metadata);
                            });
                        });

                    // Only a valid result posts the completion summary, moves the session to
                    // Drafting and reports success.
                    if (bundleResponse.Result.Validation.IsValid)
                    {
                        var completionMessage = BuildOptimizationCompletionMessage(bundleResponse, locale);
                        await SendInitializationUserMessageAsync(
                            command.SessionId,
                            completionMessage);

                        await _context.UpdateSessionAsync(new SessionUpdateCommand { Status = SessionStatus.Drafting });
                        success = true;
                    }
                    else
                    {
                        // On an invalid result that is not the final attempt, the user sees
                        // nothing and the finally block sends nothing; only a warning is logged.
                        // On the final attempt the user gets the diagnostics list. Either way the
                        // session returns to Drafting and the method returns false.
                        shouldRetry = !command.IsFinalAttempt;

                        if (command.IsFinalAttempt)
                        {
                            // Each diagnostic becomes one Markdown bullet joined by newlines. For
                            // example, severity Error, code T1 and message "title too long" render
                            // as "- [Error] T1: title too long".
                            var diagnosticsSummary = string.Join(
                                "\n",
                                bundleResponse.Result.Validation.Diagnostics.Select(
                                    diagnostic => $"- [{diagnostic.Severity}] {diagnostic.Code}: {diagnostic.Message}"));

                            await SendInitializationUserMessageAsync(
                                command.SessionId,
                                SessionUserMessages.ProposalOptimizationFailedValidation(locale, diagnosticsSummary));
                        }
                        else
                        {
                            _context.Logger.LogWarning(
                                "Proposal bundle optimization attempt {Attempt} did not pass validation for session {SessionId}",
                                command.Attempt,
                                command.SessionId);
                        }

                        await _context.UpdateSessionAsync(new SessionUpdateCommand { Status = SessionStatus.Drafting });
                        success = false;
                    }
                }
            }
            catch (Exception ex)
            {
                // The same retry rule applies to exceptions. Only the final attempt logs an error,
                // posts the failure message and sets sendErrorResponse.
                shouldRetry = !command.IsFinalAttempt;

                if (shouldRetry)
                {
                    _context.Logger.LogWarning(
                        ex,
                        "Proposal bundle optimization attempt {Attempt} failed for session {SessionId}",
                        command.Attempt,
                        command.SessionId);
                }
                else
                {
                    _context.Logger.LogError(
                        ex,
                        "Failed to complete proposal initialization for session {SessionId}",
                        command.SessionId);

                    await SendInitializationUserMessageAsync(
                        command.SessionId,
                        SessionUserMessages.SessionInitializationFailedMessage(locale));
                    sendErrorResponse = true;
                }

                // Runs for both retry and final failures. If this update itself throws, the
                // exception leaves the method after the finally block has run.
                await _context.UpdateSessionAsync(new SessionUpdateCommand { Status = SessionStatus.Drafting });
                success = false;
            }
        }
        finally
        {
            // Skipped while a retry is expected, so the frontend refreshes only once, for the
            // final outcome.
            if (!shouldRetry)
            {
                // Send completion/error message to trigger frontend refresh
                try
                {
                    var completeMessage = MessageCompletedDto.Create(
                        command.SessionId,
                        0);

                    if (sendErrorResponse)
                    {
                        // Error text is added only when the final attempt threw. A final attempt
                        // that failed validation sends a plain completion notice, because its
                        // diagnostics were already posted as a user message.
                        completeMessage.Error = SessionUserMessages.SessionInitializationFailedError(locale);
                    }

                    await _context.MessageService.SendToSessionAsync(command.SessionId, completeMessage);
                }
                catch (Exception ex)
                {
                    // A failure to send the notice is logged and swallowed, so it does not change
                    // the returned success value.
                    _context.Logger.LogError(
                        ex,
                        "Failed to send MessageCompletedDto for session {SessionId}",
                        command.SessionId);
                }
            }
        }

        return success;
    }

    /// <summary>
    /// Generates a proposal for the specified session.
    /// </summary>
    public async Task GenerateProposalAsync(SessionId sessionId, GenerateProposalOperationOptions? options = null)
    {
        // The order is: resolve the hero, load the session, check the title, build the prompt,
        // enqueue, record the stage maps, persist, then set status. Each early return sends a
        // proposal error and leaves the queue and status untouched.
        await _context.EnsureStateInitializedAsync();
        // A normalized copy is used, so trimming and defaults never change the caller's options
        // object.
        var operationOptions = CopyGenerateProposalOptions(options);

        // The hero is resolved before the session is loaded, so a missing runnable hero is
        // reported even when the title is also empty.
        var stageSelection = await _context.ResolveProposalStageSelectionAsync(
            ProposalStageExecutorKey.Generate,
            operationOptions.HeroId);
        if (stageSelection is null)
        {
            await _context.SendProposalErrorAsync(sessionId, "no-executable-hero");
            return;
        }

        var resolvedExecutorType = stageSelection.ExecutorType;

        var session = await _context.RunInUoWAsync<SessionGrainDbService, CalsaBex.DomainServices.Session>(
            async s => await s.SessionGrainGetAsync(sessionId));

        if (string.IsNullOrEmpty(session.Title))
        {
            await _context.SendProposalErrorAsync(sessionId, "Session title is empty. Please complete proposal initialization first.");
            return;
        }

        _context.Logger.LogInformation(
            "Starting proposal generation for session {SessionId}, title: {Title}, requested hero: {RequestedHeroId}, resolved hero: {ResolvedHeroId}, resolved executor: {ResolvedExecutor}",
            sessionId.Value,
            session.Title,
            operationOptions.HeroId ?? "(none)",
            stageSelection.HeroId ?? "(none)",
            resolvedExecutorType);

        // Throws if the effective AI language is blank; the scenario is passed only for the log
        // entry.
        var locale = await ResolveProposalPromptLocaleAsync(
            sessionId,
            session.Title,
            PromptScenario.OpenspecV1ProposalGenerate);

        _context.Logger.LogInformation(
            "Generating OpenSpec v1 proposal generation prompt using scenario {PromptScenario} and locale {Locale} for session title {Title}",
            PromptScenario.OpenspecV1ProposalGenerate.ToScenarioString(),
            locale,
            session.Title);

        // Whether to omit non-interactive hints depends on the executor chosen for this stage, so
        // the prompt matches the tool that will run it.
        var omitNonInteractiveHints = await ShouldOmitNonInteractiveHintsAsync(resolvedExecutorType);
        // The proposal name is preferred and the title is the fallback when the name is blank. A
        // missing template throws before anything is enqueued.
        var generatePrompt = await _context.PromptProvider.GetOpenspecV1NewWithNamePromptAsync(
            string.IsNullOrWhiteSpace(session.ProposalName) ? session.Title : session.ProposalName,
            session.Title,
            locale,
            omitNonInteractiveHints: omitNonInteractiveHints) ?? throw new InvalidOperationException("The OpenSpec v1 proposal generation prompt template was not found.");

        // Adds heroId to the message metadata only when the selection names a hero; otherwise the
        // metadata is an empty case-insensitive dictionary.
        var proposalMetadata = await AppendProviderErrorAutoRetryMetadataAsync(
            CreateProposalHeroMetadata(stageSelection),
            resolvedExecutorType);

        // Planning directions are normalized together with the explore flag before they are
        // captured in the options snapshot stored on the message.
        _context.State.PendingMessages.Enqueue(PendingMessage.EditWithAssociation(
            generatePrompt,
            MessageAssociationType.ProposalGeneration,
            CreateGenerateOptionsSnapshot(
                operationOptions,
                ProposalPlanningDirections.Normalize(operationOptions.EnableExploreMode, operationOptions.PlanningDirections)),
            proposalMetadata));

        _context.Logger.LogInformation(
            "Enqueued v1 proposal generation message for session {SessionId} with title {Title} (locale: {Locale}, executor: {Executor})",
            _context.State.SessionId.Value,
            session.Title,
            locale,
            resolvedExecutorType);

        // Map change results are not checked here, because the state is written unconditionally
        // just below.
        _context.UpdateStageHeroSelectionMap(ProposalStageExecutorKey.Generate, stageSelection);
        _context.UpdateStageExecutorMap(ProposalStageExecutorKey.Generate, resolvedExecutorType);

        await _context.WriteStateAsync();
        // Status moves to Openspecing only after the queued message is persisted.
        await _context.UpdateSessionAsync(new SessionUpdateCommand { Status = SessionStatus.Openspecing });
    }

    public async Task ExecuteProposalAsync(SessionId sessionId, ExecuteProposalOperationOptions? options = null)
    {
        // Follows the same steps as GenerateProposalAsync, but requires a proposal name instead of
        // a title and enqueues the apply prompt with the ProposalExecution association.
        await _context.EnsureStateInitializedAsync();
        var operationOptions = CopyExecuteProposalOptions(options);

        var stageSelection = await _context.ResolveProposalStageSelectionAsync(
            ProposalStageExecutorKey.Execute,
            operationOptions.HeroId);
        if (stageSelection is null)
        {
            await _context.SendProposalErrorAsync(sessionId, "no-executable-hero");
            return;
        }

        var resolvedExecutorType = stageSelection.ExecutorType;

        var session = await _context.RunInUoWAsync<SessionGrainDbService, CalsaBex.DomainServices.Session>(
            async s => await s.SessionGrainGetAsync(sessionId));

        // Checked after hero resolution, so a missing runnable hero is reported first.
        if (string.IsNullOrEmpty(session.ProposalName))
        {
            await _context.SendProposalErrorAsync(sessionId, "Proposal name is required before executing a proposal");
            return;
        }

        _context.Logger.LogInformation(
            "Starting proposal execution for session {SessionId}, proposal {ProposalName}, requested hero: {RequestedHeroId}, resolved hero: {ResolvedHeroId}, resolved executor: {ResolvedExecutor}",
            sessionId.Value,
            session.ProposalName,
            operationOptions.HeroId ?? "(none)",
            stageSelection.HeroId ?? "(none)",
            resolvedExecutorType);

        var locale = await ResolveProposalPromptLocaleAsync(
            sessionId,
            session.ProposalName,
            PromptScenario.OpenspecV1ProposalExecution);

        _context.Logger.LogInformation(
            "Generating proposal execution prompt using scenario {PromptScenario} and locale {Locale} for proposal {ProposalName}",
            PromptScenario.OpenspecV1ProposalExecution.ToScenarioString(),
            locale,
            session.ProposalName);

        var omitNonInteractiveHints = await ShouldOmitNonInteractiveHintsAsync(resolvedExecutorType);
        // The template lookup uses the proposal name and locale. A missing template throws, and
        // the queue and status stay as they were.
        var executePrompt = await _context.PromptProvider.GetOpenspecV1ApplyPromptAsync(
            session.ProposalName,
            locale,
            omitNonInteractiveHints) ?? throw new InvalidOperationException("The OpenSpec apply prompt template was not found.");

        var executionMetadata = await AppendProviderErrorAutoRetryMetadataAsync(
            CreateProposalHeroMetadata(stageSelection),
            resolvedExecutorType);

        _context.State.PendingMessages.Enqueue(PendingMessage.EditWithAssociation(
            executePrompt,
            MessageAssociationType.ProposalExecution,
            CreateExecuteOptionsSnapshot(operationOptions),
            executionMetadata));

        _context.Logger.LogInformation(
            "Enqueued V1 proposal execution message for session {SessionId} with proposal {ProposalName} (locale: {Locale}, executor: {Executor})",
            _context.State.SessionId.Value,
            session.ProposalName,
            locale,
            resolvedExecutorType);

        // Records this stage's hero and executor so later responses and routing can show and reuse
        // them.
        _context.UpdateStageHeroSelectionMap(ProposalStageExecutorKey.Execute, stageSelection);
        _context.UpdateStageExecutorMap(ProposalStageExecutorKey.Execute, resolvedExecutorType);

        await _context.WriteStateAsync();
        await _context.UpdateSessionAsync(new SessionUpdateCommand { Status = SessionStatus.Openspecing });
    }

    public async Task ProcessAnnotationsAsync(AnnotationSubmissionDto annotations)
    {
        // All failures inside the try, including the explicit ones below, are recorded as a user
        // error message and a completion notice with the error text. They are never rethrown, so
        // callers such as SendChatMessageAsync always complete normally.
        await _context.EnsureStateInitializedAsync();

        // Captured before the try so the catch block can still address the session.
        var sessionId = _context.State.SessionId;

        try
        {
            // Get session to verify the proposal name exists
            var session = await _context.RunInUoWAsync<SessionGrainDbService, CalsaBex.DomainServices.Session>(
                async s => await s.SessionGrainGetAsync(sessionId));

            // Annotations refer to files of a named proposal, so a blank name fails through the
            // catch path described above.
            if (string.IsNullOrWhiteSpace(session.ProposalName))
            {
                throw new InvalidOperationException("Proposal name is required before processing annotations");
            }

            // Get language preference from Orleans state
            var locale = await _context.GetEffectiveAILanguageAsync();

            // Generate Annotation Prompt
            var annotationsMarkdown = BuildAnnotationsMarkdown(annotations);

            // Runs with CancellationToken.None, so this lookup cannot be cancelled from here.
            var optimizePrompt = await _context.PromptProvider.GetSessionAnnotationProcessingPromptAsync(
                sessionId.Value,
                session.ProposalName,
                annotationsMarkdown,
                locale,
                CancellationToken.None);

            // A null prompt means no annotation template exists for the locale and is reported
            // through the catch path.
            if (optimizePrompt == null)
            {
                throw new InvalidOperationException($"Annotation prompt for locale {locale} not found.");
            }

            // Enqueue message for AI processing
            _context.State.PendingMessages.Enqueue(PendingMessage.EditWithAssociation(
                optimizePrompt,
                MessageAssociationType.Annotation,
                metadata: await AppendProviderErrorAutoRetryMetadataAsync()));

            _context.Logger.LogInformation(
                "Enqueued annotation processing message for session {SessionId}",
                _context.State.SessionId.Value);

            // The queued message is persisted before the achievement event, so a failure there
            // cannot lose it.
            await _context.WriteStateAsync();

            try
            {
                // Achievement recording failures are only logged. The inner catch keeps them out
                // of the outer error path, so the user is not told annotation processing failed.
                await _context.ApplyAchievementEventAsync(
                    BuildReviewSubmissionAchievementEvent(session, annotations));
            }
            catch (Exception achievementEx)
            {
                _context.Logger.LogWarning(
                    achievementEx,
                    "Failed to record review submission achievement event for session {SessionId}",
                    sessionId.Value);
            }
        }
        catch (Exception ex)
        {
            _context.Logger.LogError(
                ex,
                "Error processing annotations for session {SessionId}",
                sessionId.Value);

            // The error is stored as an Edit-mode user message, with isAnnotationError and the
            // exception text in its metadata, so it appears in the session history.
            await _context.RunInUoWAsync<SessionGrainDbService>(async dbService =>
            {
                await dbService.CreateUserMessageAsync(
                    sessionId,
                    $"Error processing annotations: {ex.Message}",
                    MessageMode.Edit,
                    metadata: new Dictionary<string, object>
                    {
                        { "isAnnotationError", true },
                        { "error", ex.Message }
                    });
            });

            // Completes the pending UI turn with the exception message as its error.
            var errorMessage = MessageCompletedDto.Create(sessionId, 0);
            errorMessage.Error = ex.Message;
            await _context.MessageService.SendToSessionAsync(sessionId, errorMessage);
        }
    }

    public async Task ArchiveProposalAsync(SessionId sessionId, ArchiveProposalOperationOptions? options = null)
    {
        // Follows the same steps as ExecuteProposalAsync, and additionally looks up the project
        // path, discards scheduled messages and sets status to Archiving.
        await _context.EnsureStateInitializedAsync();
        var operationOptions = CopyArchiveProposalOptions(options);

        var stageSelection = await _context.ResolveProposalStageSelectionAsync(
            ProposalStageExecutorKey.Archive,
            operationOptions.HeroId);
        if (stageSelection is null)
        {
            await _context.SendProposalErrorAsync(sessionId, "no-executable-hero");
            return;
        }

        var resolvedExecutorType = stageSelection.ExecutorType;

        var session = await _context.RunInUoWAsync<SessionGrainDbService, CalsaBex.DomainServices.Session>(
            async s => await s.SessionGrainGetAsync(sessionId));

        if (string.IsNullOrEmpty(session.ProposalName))
        {
            await _context.SendProposalErrorAsync(sessionId, "Proposal name is required before archiving a proposal");
            return;
        }

        _context.Logger.LogInformation(
            "Starting proposal archive for session {SessionId}, proposal {ProposalName}, requested hero: {RequestedHeroId}, resolved hero: {ResolvedHeroId}, resolved executor: {ResolvedExecutor}",
            sessionId.Value,
            session.ProposalName,
            operationOptions.HeroId ?? "(none)",
            stageSelection.HeroId ?? "(none)",
            resolvedExecutorType);

        var locale = await ResolveProposalPromptLocaleAsync(
            sessionId,
            session.ProposalName,
            PromptScenario.OpenspecV1ProposalArchive);

        // Get project path for MonoSpecs auto-commit
        string? projectPath = null;
        // Project lookup failures are logged and projectPath stays null, so the archive prompt is
        // built without a path instead of the operation failing.
        try
        {
            var project = await _context.RunInUoWAsync<SessionGrainDbService, CalsaBex.DomainServices.Project?>(
                async s => await s.GetProjectAsync(session.ProjectId));

            if (project != null)
            {
                projectPath = project.Path;
                _context.Logger.LogInformation(
                    "Retrieved project path {ProjectPath} for session {SessionId}",
                    projectPath,
                    sessionId.Value);
            }
        }
        catch (Exception ex)
        {
            _context.Logger.LogWarning(
                ex,
                "Failed to retrieve project path for session {SessionId}. MonoSpecs auto-commit will be disabled.",
                sessionId.Value);
        }

        _context.Logger.LogInformation(
            "Generating proposal archive prompt using scenario {PromptScenario}, locale {Locale}, projectPath: {ProjectPath} for proposal {ProposalName}",
            PromptScenario.OpenspecV1ProposalArchive.ToScenarioString(),
            locale,
            projectPath ?? "none",
            session.ProposalName);

        // The project path, possibly null, goes into the archive prompt; a missing template throws
        // before anything is enqueued.
        var archivePrompt = await _context.PromptProvider.GetOpenspecV1ArchivePromptAsync(
            session.ProposalName,
            locale,
            projectPath) ?? throw new InvalidOperationException("The OpenSpec archive prompt template was not found.");

        var archiveMetadata = await AppendProviderErrorAutoRetryMetadataAsync(
            CreateProposalHeroMetadata(stageSelection),
            resolvedExecutorType);

        _context.State.PendingMessages.Enqueue(PendingMessage.EditWithAssociation(
            archivePrompt,
            MessageAssociationType.ProposalArchive,
            CreateArchiveOptionsSnapshot(operationOptions),
            archiveMetadata));

        _context.Logger.LogInformation(
            "Enqueued V1 proposal archive message for session {SessionId} with proposal {ProposalName} (locale: {Locale}, projectPath: {ProjectPath}, executor: {Executor})",
            _context.State.SessionId.Value,
            session.ProposalName,
            locale,
            projectPath ?? "none",
            resolvedExecutorType);

        _context.UpdateStageHeroSelectionMap(ProposalStageExecutorKey.Archive, stageSelection);
        _context.UpdateStageExecutorMap(ProposalStageExecutorKey.Archive, resolvedExecutorType);

        await _context.WriteStateAsync();
        // Skip remaining scheduled retries so archive cannot be blocked behind an older retry cycle.
        await _context.DiscardScheduledMessagesAsync();
        // The status change comes after both the state write and the discard of scheduled
        // messages.
        await _context.UpdateSessionAsync(new SessionUpdateCommand { Status = SessionStatus.Archiving });
    }

    public Task HandlePendingMessageAsync(
        CalsaBex.DomainServices.Session session,
        PendingMessage pendingMessage,
        PendingMessage? currentPendingMessage,
        CancellationToken token)
    {
        // Delegates to the shared context logic and passes the proposal handler as the strategy
        // for this session type.
        return _context.HandlePendingMessageAsync(
            session,
            pendingMessage,
            currentPendingMessage,
            _handler,
            token);
    }

    public async Task EnrichSessionResponseAsync(
        CalsaBex.DomainServices.Session session,
        CalsaBex.DomainServices.Project project,
        SessionResponseDto responseDto)
    {
        // OpenSpec file info is loaded only for sessions with a proposal name, from the working
        // directory if set and otherwise from the project path. Load failures are logged and the
        // field is left unset.
        if (!string.IsNullOrEmpty(session.ProposalName))
        {
            try
            {
                responseDto.OpenSpecFiles = await _context.OpenSpecFileService.GetOpenSpecFilesInfoAsync(
                    string.IsNullOrEmpty(session.WorkingDirectory) ? project.Path : session.WorkingDirectory,
                    session.ProposalName);
            }
            catch (Exception ex)
            {
                _context.Logger.LogWarning(
                    ex,
                    "Failed to load OpenSpec file info for session {SessionId}",
                    session.Id.Value);
            }
        }

        // Archived sessions get file info only, without the stage executor and hero maps.
        if (session.Status == SessionStatus.Archived)
        {
            return;
        }

        // Maps are normalized before exposure. Empty results leave the DTO properties untouched
        // rather than assigning empty collections.
        var resolvedStageKeys = SessionExecutorSelectionResolver.NormalizeStageExecutorMap(_context.State.StageExecutorMapByStageKey);
        if (resolvedStageKeys.Count > 0)
        {
            // Only provider type and last update time are copied into the DTO for each stage.
            responseDto.StageExecutorMap = resolvedStageKeys.ToDictionary(
                kvp => kvp.Key,
                kvp => new StageExecutorInfoDto
                {
                    ProviderType = kvp.Value.ProviderType,
                    LastUpdated = kvp.Value.LastUpdated
                });
        }

        var stageHeroMap = SessionExecutorSelectionResolver.NormalizeStageHeroSelectionMap(_context.State.StageHeroSelectionMapByStageKey);
        if (stageHeroMap.Count > 0)
        {
            responseDto.StageHeroSelectionMap = stageHeroMap;
        }
    }

    public IReadOnlyList<ISessionNotificationSource> NotificationSources
    {
        get
        {
            // The session id is captured when the property is read. Each read builds a new
            // single-item list whose tasks-location lookup runs a fresh database query on every
            // call.
            var sessionId = _context.State.SessionId;
            return
            [
                new ProposalTasksProgressNotificationSource(
                    _context.OpenSpecFileService,
                    _ => ResolveProposalTasksLocationAsync(sessionId))
            ];
        }
    }

    #endregion

    #region Proposal-Specific Operations

    /// <summary>
    /// Finds where the proposal's task files live. It returns null when there is no proposal name,
    /// or when there is no working directory and the project cannot be found; the working directory
    /// takes priority over the project path.
    /// </summary>
    private async Task<ProposalTasksLocation?> ResolveProposalTasksLocationAsync(SessionId sessionId)
    {
        var session = await _context.RunInUoWAsync<SessionGrainDbService, CalsaBex.DomainServices.Session>(
            async s => await s.SessionGrainGetAsync(sessionId));

        if (string.IsNullOrEmpty(session.ProposalName))
        {
            return null;
        }

        var projectPath = session.WorkingDirectory;
        if (string.IsNullOrEmpty(projectPath))
        {
            var project = await _context.RunInUoWAsync<SessionGrainDbService, CalsaBex.DomainServices.Project?>(
                async s => await s.GetProjectAsync(session.ProjectId));

            if (project is null)
            {
                return null;
            }

            projectPath = project.Path;
        }

        return new ProposalTasksLocation(projectPath, session.ProposalName);
    }

    #endregion

    #region Operation Helpers

    /// <summary>
    /// The scenarios appear only in the log message. A blank effective language throws, so no
    /// prompt is ever built with an empty locale.
    /// </summary>
    private async Task<string> ResolveProposalPromptLocaleAsync(
        SessionId sessionId,
        string proposalName,
        params PromptScenario[] scenarios)
    {
        var locale = await _context.GetEffectiveAILanguageAsync();
        if (string.IsNullOrWhiteSpace(locale))
        {
            throw new InvalidOperationException(
                $"Effective AI language was empty while preparing proposal prompt for session {sessionId.Value}.");
        }

        // Example: two scenarios whose scenario strings are a and b log as "a, b".
        var promptScenarios = string.Join(", ", scenarios.Select(scenario => scenario.ToScenarioString()));

        _context.Logger.LogInformation(
            "Resolved proposal prompt locale {Locale} for session {SessionId}, proposal {ProposalName}, scenarios {PromptScenarios}",
            locale,
            sessionId.Value,
            proposalName,
            promptScenarios);

        return locale;
    }

    /// <summary>
    /// Returns null without a notice when no stage applies. Otherwise it resolves the hero for the
    /// stage using the hero id carried by the pending message, and sends the no-executable-hero
    /// completion notice when nothing can run.
    /// </summary>
    private async Task<StageHeroSelectionDto?> ResolveRuntimeStageSelectionAsync(
        ProposalStageExecutorKey? stageKey,
        PendingMessage pendingMessage,
        SessionId sessionId,
        CancellationToken token)
    {
        if (stageKey is not { } key)
        {
            return null;
        }

        var selection = await _context.ResolveProposalStageSelectionAsync(
            key,
            SessionGrain.ResolveHeroIdFromPendingMessage(pendingMessage));
        if (selection is not null)
        {
            return selection;
        }

        var errorMessage = MessageCompletedDto.Create(sessionId, 0);
        errorMessage.Error = "no-executable-hero";
        await _context.MessageService.SendToSessionAsync(sessionId, errorMessage);
        return null;
    }

    /// <summary>
    /// Builds a fresh options object. Planning direction ids are trimmed and each entry is copied,
    /// the hero id is normalized, and the content language is normalized under the name
    /// "ProposalContentLanguage". Null options give null directions, false flags and a null explore
    /// mode.
    /// </summary>
    private static GenerateProposalOperationOptions CopyGenerateProposalOptions(GenerateProposalOperationOptions? options)
    {
        return new GenerateProposalOperationOptions
        {
            PlanningDirections = options?.PlanningDirections?
                .Select(direction => new PlanningDirectionOptionDto
                {
                    Id = direction.Id?.Trim(),
                    Enabled = direction.Enabled
                })
                .ToArray(),
            HeroId = NormalizeHeroId(options?.HeroId),
            ProposalContentLanguage = ProposalContentLanguage.Normalize(
                options?.ProposalContentLanguage,
                nameof(options.ProposalContentLanguage)),
            RequireDrafting = options?.RequireDrafting ?? false,
            UseConfiguredPlanningDirections = options?.UseConfiguredPlanningDirections ?? false,
            EnableExploreMode = options?.EnableExploreMode
        };
    }

    /// <summary>
    /// Without a target repository scope in the metadata, instructions are rendered from the
    /// metadata unchanged. With a scope, the resolver result decides. ProjectMissing returns a
    /// failure message and no instructions. QueryFailed logs, keeps the saved repositories and sets
    /// FallbackApplied. Any other status replaces the repository list in the metadata with the
    /// resolved repositories before rendering.
    /// </summary>
    internal static async Task<ProposalRepositoryScopeStep> ResolveRepositoryScopeStepAsync(
        string? sessionMetadata,
        ProjectId projectId,
        CalsaBex.DomainServices.Project project,
        string locale,
        Func<SelectAllRepositoryResolver> resolverFactory,
        ILogger logger,
        SessionId sessionId,
        bool includeArtifactInstructions = true)
    {
        var repositoryScopeMetadata = sessionMetadata;
        var targetRepositoryScope = TargetRepositoryScopeSessionMetadata.Read(sessionMetadata);
        var fallbackApplied = false;

        if (targetRepositoryScope is not null)
        {
            // A new resolver is taken from the factory for each call and is asked for repositories
            // matching the scope's access type.
            var resolution = await resolverFactory().ResolveAsync(project, targetRepositoryScope.AccessType);
            switch (resolution.Status)
            {
                case SelectAllRepositoryResolutionStatus.ProjectMissing:
                    return new ProposalRepositoryScopeStep(null, $"Project '{projectId.Value}' does not exist.", false);
                case SelectAllRepositoryResolutionStatus.QueryFailed:
                    logger.LogWarning(
                        "Select-all repository scope for session {SessionId} fell back to the saved repositories: {FailureMessage}",
                        sessionId.Value,
                        resolution.FailureMessage);
                    fallbackApplied = true;
                    break;
                default:
                    repositoryScopeMetadata = TargetRepositoryScopeSessionMetadata.ReplaceRepositories(
                        sessionMetadata,
                        resolution.Repositories);
                    break;
            }
        }

        return new ProposalRepositoryScopeStep(
            RenderRepositoryScopeInstructions(repositoryScopeMetadata, locale, includeArtifactInstructions),
            null,
            fallbackApplied);
    }

    /// <summary>
    /// Builds Chinese or English text depending on the locale and joins the lines with
    /// Environment.NewLine. Example, en-US with artifact instructions and one repository with path
    /// src/app, access type read and no names: authority line, section rule, column rule, marker
    /// rule, "Confirmed repository entries:", the two-row table header, then "| src/app | src/app |
    /// - | Current change context |".
    /// </summary>
    internal static string RenderRepositoryScopeInstructions(
        string? sessionMetadata,
        string locale,
        bool includeArtifactInstructions = true)
    {
        var isChinese = ProposalPlanningDirections.IsChineseLocale(locale);
        var repositories = ReadTargetRepositories(sessionMetadata);
        var sectionTitle = isChinese ? "涉及仓库" : "Involved Repositories";
        var tableHeader = isChinese
            ? "| 仓库名称 | 路径 | 编辑权限 | 用途 |\n| --- | --- | --- | --- |"
            : "| Repository Name | Path | Edit Permission | Purpose |\n| --- | --- | --- | --- |";
        var purpose = isChinese ? "当前变更上下文" : "Current change context";

        var lines = new List<string>
        {
            isChinese
                ? "此仓库范围来自当前会话的结构化 `targetRepositories` 元数据，是权限的唯一权威来源。"
                : "This repository scope comes from the current session's structured `targetRepositories` metadata and is the sole authority for permissions."
        };

        if (includeArtifactInstructions)
        {
            lines.Add(isChinese
                ? "在 `proposal.md` 中必须且只能生成一个 `## " + sectionTitle + "` 章节；不要在其他工件中生成该章节。"
                : "In `proposal.md`, generate exactly one `## " + sectionTitle + "` section; do not generate this section in other artifacts.");
            // Split on the newline keeps only the column-name row of the header, without the
            // separator row.
            lines.Add(isChinese
                ? "该章节必须使用固定列：`" + tableHeader.Split('\n')[0] + "`。"
                : "That section must use these fixed columns: `" + tableHeader.Split('\n')[0] + "`.");
        }

        lines.Add(isChinese
            ? "`[editable]` 表示已确认的 `write`，`-` 表示已确认的 `read`。不得改写、升级、降级或推断任何权限，也不得添加未列出的仓库。"
            : "`[editable]` means confirmed `write` and `-` means confirmed `read`. Do not rewrite, upgrade, downgrade, or infer any permission, and do not add repositories not listed here.");

        // With no confirmed repositories, a statement replaces the table. With artifact
        // instructions it must go inside the section; without them it only forbids inferring write
        // permission.
        if (repositories.Count == 0)
        {
            lines.Add(includeArtifactInstructions
                ? isChinese
                    ? "当前未指定可确认的仓库范围。`## " + sectionTitle + "` 章节必须包含此说明；不得生成空表格或虚构仓库条目。"
                    : "No confirmed repository scope is specified for this change. The `## " + sectionTitle + "` section must contain this statement; do not render an empty table or invent repository entries."
                : isChinese
                    ? "当前没有已确认的仓库范围。不得推断写入权限。"
                    : "No repository scope is confirmed. Do not infer write permission.");
            return string.Join(Environment.NewLine, lines);
        }

        lines.Add(isChinese ? "已确认的仓库条目：" : "Confirmed repository entries:");
        lines.Add(tableHeader);
        // Every row uses the same purpose text; display name, path and marker come from the parsed
        // entries.
        lines.AddRange(repositories.Select(repository =>
            $"| {repository.DisplayName} | {repository.Path} | {repository.PermissionMarker} | {purpose} |"));
        return string.Join(Environment.NewLine, lines);
    }

    /// <summary>
    /// Returns an empty list for blank text, malformed JSON, a non-object root, or a missing or
    /// non-array targetRepositories. The first property matching that name case-insensitively is
    /// used. Items that are not objects, lack a path, or have an access type other than write or
    /// read are skipped. A missing access type counts as write.
    /// </summary>
    private static IReadOnlyList<ProposalRepositoryScopeEntry> ReadTargetRepositories(string? sessionMetadata)
    {
        if (string.IsNullOrWhiteSpace(sessionMetadata))
        {
            return Array.Empty<ProposalRepositoryScopeEntry>();
        }

        try
        {
            using var document = JsonDocument.Parse(sessionMetadata);
            if (document.RootElement.ValueKind != JsonValueKind.Object)
            {
                return Array.Empty<ProposalRepositoryScopeEntry>();
            }

            var targetRepositories = default(JsonElement);
            foreach (var property in document.RootElement.EnumerateObject())
            {
                if (string.Equals(property.Name, "targetRepositories", StringComparison.OrdinalIgnoreCase))
                {
                    targetRepositories = property.Value;
                    break;
                }
            }

            if (targetRepositories.ValueKind != JsonValueKind.Array)
            {
                return Array.Empty<ProposalRepositoryScopeEntry>();
            }

            // Keyed by path ignoring case, so each repository appears once; the list keeps output
            // order.
            var entriesByPath = new Dictionary<string, ProposalRepositoryScopeEntry>(StringComparer.OrdinalIgnoreCase);
            var orderedPaths = new List<string>();
            foreach (var item in targetRepositories.EnumerateArray())
            {
                if (item.ValueKind != JsonValueKind.Object)
                {
                    continue;
                }

                var path = ReadMetadataText(item, "path");
                if (path is null)
                {
                    continue;
                }

                var name = ReadMetadataText(item, "name");
                var displayName = ReadMetadataText(item, "displayName") ?? name ?? path;
                var accessType = ReadMetadataText(item, "accessType")?.ToLowerInvariant() ?? "write";
                var permissionMarker = accessType switch
                {
                    "write" => "[editable]",
                    "read" => "-",
                    _ => null
                };
                if (permissionMarker is null)
                {
                    continue;
                }

                // A repeated path is moved to its latest position and its entry replaced. Example:
                // entries A (write), B (read), then a (read) produce B, then a marked "-". The
                // dictionary keeps the first key spelling, but the ignore-case comparer still
                // finds it under "a".
                orderedPaths.RemoveAll(existingPath => string.Equals(existingPath, path, StringComparison.OrdinalIgnoreCase));
                entriesByPath[path] = new ProposalRepositoryScopeEntry(path, displayName, permissionMarker);
                orderedPaths.Add(path);
            }

            // Output order follows the last occurrence of each path.
            return orderedPaths.Select(orderedPath => entriesByPath[orderedPath]).ToArray();
        }
        catch (JsonException)
        {
            // Only JsonException is turned into an empty list.
            return Array.Empty<ProposalRepositoryScopeEntry>();
        }
    }

    /// <summary>
    /// Returns the trimmed text of the first property with the given name, ignoring case, whose
    /// value is a string. Properties with that name but non-string values are skipped, and a blank
    /// result becomes null.
    /// </summary>
    private static string? ReadMetadataText(JsonElement element, string propertyName)
    {
        foreach (var property in element.EnumerateObject())
        {
            if (!string.Equals(property.Name, propertyName, StringComparison.OrdinalIgnoreCase)
                || property.Value.ValueKind != JsonValueKind.String)
            {
                continue;
            }

            var value = property.Value.GetString()?.Trim();
            return string.IsNullOrWhiteSpace(value) ? null : value;
        }

        return null;
    }

    /// <summary>
    /// Execute options carry only a hero id, which is normalized into a new object.
    /// </summary>
    private static ExecuteProposalOperationOptions CopyExecuteProposalOptions(ExecuteProposalOperationOptions? options)
    {
        return new ExecuteProposalOperationOptions
        {
            HeroId = NormalizeHeroId(options?.HeroId)
        };
    }

    /// <summary>
    /// Same as the execute copy: a new object with only the normalized hero id.
    /// </summary>
    private static ArchiveProposalOperationOptions CopyArchiveProposalOptions(ArchiveProposalOperationOptions? options)
    {
        return new ArchiveProposalOperationOptions
        {
            HeroId = NormalizeHeroId(options?.HeroId)
        };
    }

    /// <summary>
    /// The explore flag is taken from the normalized directions, not from the raw EnableExploreMode
    /// option. It is written with bool.ToString, so it reads "True" or "False", while each
    /// direction is written as id:lowercase-bool. Example: explore enabled and another direction x
    /// disabled give "explore:true,x:false".
    /// </summary>
    internal static ProposalOperationOptionsSnapshot CreateGenerateOptionsSnapshot(
        GenerateProposalOperationOptions options,
        NormalizedProposalPlanningDirections normalizedPlanningDirections)
    {
        var enableExploreMode = normalizedPlanningDirections.IsEnabled("explore");
        return new ProposalOperationOptionsSnapshot
        {
            Operation = "generate",
            Attributes = BuildProposalOperationAttributes(
                options.HeroId,
                new KeyValuePair<string, string>("enableExploreMode", enableExploreMode.ToString()),
                new KeyValuePair<string, string>("proposalContentLanguage", options.ProposalContentLanguage),
                new KeyValuePair<string, string>(
                    "planningDirections",
                    string.Join(",", normalizedPlanningDirections.Directions.Select(direction =>
                        $"{direction.Id}:{direction.Enabled.ToString().ToLowerInvariant()}")))),
        };
    }

    internal static ProposalOperationOptionsSnapshot CreateExecuteOptionsSnapshot(ExecuteProposalOperationOptions options)
    {
        return new ProposalOperationOptionsSnapshot
        {
            Operation = "execute",
            Attributes = BuildProposalOperationAttributes(options.HeroId)
        };
    }

    internal static ProposalOperationOptionsSnapshot CreateArchiveOptionsSnapshot(ArchiveProposalOperationOptions options)
    {
        return new ProposalOperationOptionsSnapshot
        {
            Operation = "archive",
            Attributes = BuildProposalOperationAttributes(options.HeroId)
        };
    }

    /// <summary>
    /// Additional attributes are applied in order, so a later duplicate key overwrites an earlier
    /// one. heroId is added last and only when it is not blank, so it also overrides any heroId
    /// passed in the additional attributes.
    /// </summary>
    internal static Dictionary<string, string> BuildProposalOperationAttributes(
        string? heroId,
        params KeyValuePair<string, string>[] additionalAttributes)
    {
        var attributes = new Dictionary<string, string>();
        foreach (var (key, value) in additionalAttributes)
        {
            attributes[key] = value;
        }

        if (!string.IsNullOrWhiteSpace(heroId))
        {
            attributes["heroId"] = heroId;
        }

        return attributes;
    }

    /// <summary>
    /// Returns null instead of an empty dictionary when the selection names no hero;
    /// AppendProviderErrorAutoRetryMetadataAsync then turns that into an empty dictionary.
    /// </summary>
    internal static Dictionary<string, string>? CreateProposalHeroMetadata(StageHeroSelectionDto selection)
    {
        if (string.IsNullOrWhiteSpace(selection.HeroId))
        {
            return null;
        }

        return new Dictionary<string, string>
        {
            ["heroId"] = selection.HeroId
        };
    }

    internal static string? NormalizeHeroId(string? heroId)
    {
        // Trims the hero id; blank or whitespace input becomes null, so "  h1 " becomes "h1" and "
        // " becomes null.
        return string.IsNullOrWhiteSpace(heroId) ? null : heroId.Trim();
    }

    private Task<bool> ShouldOmitNonInteractiveHintsAsync(AIProviderType executorType)
    {
        // The resolver is fetched from the service provider on each call rather than held in a
        // field.
        var resolver = _context.Services.GetRequiredService<CalsaBex.Application.Services.IAgentCliInteractiveControlResolver>();
        return resolver.ShouldOmitNonInteractiveHintsAsync(executorType);
    }

    private Task<Dictionary<string, string>> AppendProviderErrorAutoRetryMetadataAsync(
        Dictionary<string, string>? metadata = null,
        AIProviderType? executorType = null,
        CancellationToken cancellationToken = default)
    {
        // Returns a new case-insensitive dictionary, either empty or copied from the given
        // metadata. Callers can add keys without changing the input, and lookups such as heroId
        // ignore case.
        return Task.FromResult(metadata is null
            ? new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            : new Dictionary<string, string>(metadata, StringComparer.OrdinalIgnoreCase));
    }

    internal static string BuildOptimizationCompletionMessage(
        ProposalOptimizationBundleResponseDto bundleResponse,
        string locale)
    {
        // Reads the applied title mode, title and proposal name from the summary; a missing
        // optimized description is passed on as an empty string.
        ArgumentNullException.ThrowIfNull(bundleResponse);

        var summary = bundleResponse.Summary;
        var appliedTitleMode = summary.AppliedTitleMode;
        var appliedTitle = summary.AppliedTitle;
        var appliedProposalName = summary.AppliedProposalName;
        var description = bundleResponse.Result.OptimizedDescription ?? string.Empty;

        return SessionUserMessages.ProposalOptimizationCompleted(
            locale,
            appliedTitleMode,
            appliedTitle,
            appliedProposalName,
            description);
    }

    private async Task SendInitializationUserMessageAsync(SessionId sessionId, string content)
    {
        // Each message is posted in its own unit of work, so an earlier message stays stored even
        // if a later step of initialization fails.
        await _context.RunInUoWAsync<SessionGrainDbService>(async dbService =>
        {
            await dbService.SendInitializationUserMessageAsync(sessionId, content);
        });
    }

    /// <summary>
    /// Builds a structured Markdown document for annotations.
    /// </summary>
    /// <param name="annotations">The annotations to format.</param>
    internal static string BuildAnnotationsMarkdown(AnnotationSubmissionDto annotations)
    {
        // Builds a Global Prompt section when present, then one section per file that has a
        // non-blank file annotation or at least one block with non-blank text. Blank blocks are
        // dropped, and an empty submission gives an empty string. hasContent makes a blank line
        // separate consecutive sections.
        ArgumentNullException.ThrowIfNull(annotations);

        var sb = new StringBuilder();
        var hasContent = false;

        if (!string.IsNullOrWhiteSpace(annotations.GlobalPrompt))
        {
            sb.AppendLine("## Global Prompt")
                .AppendLine()
                .AppendLine("This guidance applies to the proposal as a whole.")
                .AppendLine();
            AppendFencedSection(sb, "Proposal-wide Guidance", "markdown", annotations.GlobalPrompt);
            hasContent = true;
        }

        // A null file list or block list is treated as empty here.
        foreach (var file in annotations.Files ?? new List<FileAnnotationDto>())
        {
            var blockAnnotations = (file.BlockAnnotations ?? new List<BlockAnnotationDto>())
                .Where(block => !string.IsNullOrWhiteSpace(block.AnnotationText))
                .ToList();
            var hasFileAnnotation = !string.IsNullOrWhiteSpace(file.FileAnnotation);
            if (blockAnnotations.Count == 0 && !hasFileAnnotation)
            {
                continue;
            }

            if (hasContent)
            {
                sb.AppendLine();
            }

            sb.Append("## File: ")
                .Append(FormatInlineCode(file.FileName))
                .AppendLine()
                .AppendLine();

            foreach (var block in blockAnnotations)
            {
                sb.Append("### Block: lines ")
                    .Append(block.StartLineNumber)
                    .Append('-')
                    .Append(block.EndLineNumber)
                    .Append(", type ")
                    .Append(FormatInlineCode(block.BlockType))
                    .AppendLine()
                    .AppendLine();

                AppendFencedSection(sb, "Original Content", "text", block.OriginalContent);
                sb.AppendLine();
                AppendFencedSection(sb, "Annotation", "markdown", block.AnnotationText);
                sb.AppendLine();
            }

            if (hasFileAnnotation)
            {
                AppendFencedSection(sb, "File-level Annotation", "markdown", file.FileAnnotation);
            }

            hasContent = true;
        }

        return sb.ToString();
    }

    private static string FormatInlineCode(string? value)
    {
        value ??= string.Empty;
        // The delimiter is one backtick longer than the longest backtick run in the value, so
        // content backticks cannot end the span. Example: a``b has a run of 2, so it renders as
        // ```a``b```. An empty or null value gives two backticks.
        var delimiterLength = Math.Max(1, LongestRun(value, '`') + 1);
        var delimiter = new string('`', delimiterLength);

        // A space is added inside the delimiters when the value starts or ends with whitespace.
        return value.Length > 0 && (char.IsWhiteSpace(value[0]) || char.IsWhiteSpace(value[^1]))
            ? $"{delimiter} {value} {delimiter}"
            : $"{delimiter}{value}{delimiter}";
    }

    private static void AppendFencedSection(StringBuilder sb, string heading, string language, string? content)
    {
        content ??= string.Empty;
        // The tilde fence is at least three long and always longer than any tilde run in the
        // content. For example, content containing four tildes gets a fence of five.
        var fence = new string('~', Math.Max(3, LongestRun(content, '~') + 1));

        sb.Append("#### ")
            .AppendLine(heading)
            .AppendLine()
            .Append(fence)
            .AppendLine(language)
            .Append(content);

        // Adds a line break when the content does not end with one, so the closing fence always
        // starts on its own line.
        if (!content.EndsWith("\n", StringComparison.Ordinal))
        {
            sb.AppendLine();
        }

        sb.AppendLine(fence);
    }

    /// <summary>
    /// Returns the longest run of consecutive copies of the character. For example, a``b` with a
    /// backtick gives 2, and an empty string gives 0.
    /// </summary>
    private static int LongestRun(string value, char character)
    {
        var longest = 0;
        var current = 0;
        foreach (var currentCharacter in value)
        {
            if (currentCharacter == character)
            {
                current++;
                longest = Math.Max(longest, current);
            }
            else
            {
                current = 0;
            }
        }

        return longest;
    }

    internal static AchievementEventRequest BuildReviewSubmissionAchievementEvent(
        CalsaBex.DomainServices.Session session,
        AnnotationSubmissionDto annotations)
    {
        ArgumentNullException.ThrowIfNull(session);
        ArgumentNullException.ThrowIfNull(annotations);

        // The timestamp is normalized once and reused for both the event time and the dedupe key,
        // so the two always agree.
        var occurredAtUtc = NormalizeReviewSubmissionOccurredAtUtc(annotations.SubmittedAt);
        var totalAnnotations = CountSubmittedAnnotations(annotations);
        // Counts files with a non-blank file annotation or at least one block with non-blank text;
        // a null file list gives 0.
        var affectedFiles = annotations.Files?.Count(file =>
            file.BlockAnnotations.Any(block => !string.IsNullOrWhiteSpace(block.AnnotationText))
            || !string.IsNullOrWhiteSpace(file.FileAnnotation)) ?? 0;

        // The event's metadata JSON records the fixed source label proposal-annotation, the
        // annotation count and the file count.
        return new AchievementEventRequest
        {
            SourceAction = "review.submitted",
            OccurredAtUtc = occurredAtUtc,
            SourceDedupeKey = BuildReviewSubmissionAchievementDedupeKey(
                session.Id,
                annotations,
                occurredAtUtc),
            ProjectId = session.ProjectId.Value.ToString(),
            SessionId = session.Id.Value,
            MetadataJson = JsonSerializer.Serialize(new Dictionary<string, object>
            {
                ["source"] = "proposal-annotation",
                ["annotationCount"] = totalAnnotations,
                ["fileCount"] = affectedFiles
            })
        };
    }

    /// <summary>
    /// An unset submission time becomes the current UTC time. UTC values are kept as they are, and
    /// other kinds are converted with ToUniversalTime, which treats Unspecified as local time.
    /// </summary>
    private static DateTime NormalizeReviewSubmissionOccurredAtUtc(DateTime submittedAt)
        => submittedAt == default
            ? DateTime.UtcNow
            : submittedAt.Kind == DateTimeKind.Utc
                ? submittedAt
                : submittedAt.ToUniversalTime();

    /// <summary>
    /// A positive TotalAnnotations from the submission is used as given. Otherwise the count is
    /// non-blank blocks plus non-blank file annotations plus one for a non-blank global prompt.
    /// Example: one file with two non-blank blocks, another with only a file annotation, and a
    /// global prompt give 2 + 1 + 1 = 4.
    /// </summary>
    private static int CountSubmittedAnnotations(AnnotationSubmissionDto annotations)
    {
        if (annotations.TotalAnnotations > 0)
        {
            return annotations.TotalAnnotations;
        }

        var blockCount = annotations.Files?
            .Sum(file => (file.BlockAnnotations?.Count(block => !string.IsNullOrWhiteSpace(block.AnnotationText)) ?? 0)
                + (string.IsNullOrWhiteSpace(file.FileAnnotation) ? 0 : 1))
            ?? 0;
        return blockCount + (string.IsNullOrWhiteSpace(annotations.GlobalPrompt) ? 0 : 1);
    }

    private static string BuildReviewSubmissionAchievementDedupeKey(
        SessionId sessionId,
        AnnotationSubmissionDto annotations,
        DateTime occurredAtUtc)
    {
        // The key input holds the session id, the round-trip ISO time, the annotation count, then
        // each file's path, name and file-annotation flag with its blocks' id, line range and UTC
        // timestamp.
        var builder = new StringBuilder()
            .Append(sessionId.Value)
            .Append('|')
            .Append(occurredAtUtc.ToString("O"))
            .Append('|')
            .Append(CountSubmittedAnnotations(annotations))
            .Append('|');

        // Files are sorted by path and blocks by id with ordinal ordering, so the same submission
        // in a different input order gives the same key.
        foreach (var file in (annotations.Files ?? []).OrderBy(file => file.FilePath, StringComparer.Ordinal))
        {
            builder.Append(file.FilePath)
                .Append('|')
                .Append(file.FileName)
                .Append('|')
                .Append(string.IsNullOrWhiteSpace(file.FileAnnotation) ? "none" : "file")
                .Append('|');
            foreach (var block in file.BlockAnnotations.OrderBy(block => block.Id, StringComparer.Ordinal))
            {
                builder.Append(block.Id)
                    .Append(':')
                    .Append(block.StartLineNumber)
                    .Append('-')
                    .Append(block.EndLineNumber)
                    .Append(':')
                    .Append(block.Timestamp.ToUniversalTime().ToString("O"))
                    .Append('|');
            }
        }

        // The SHA-256 of the UTF-8 text is written as lowercase hex and prefixed with review and
        // the session id, so the key length stays fixed however many files are included.
        var hash = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(builder.ToString()))).ToLowerInvariant();
        return $"review:{sessionId.Value}:{hash}";
    }

    #endregion

    #region Nested Types

    /// <summary>
    /// One parsed repository row: path, display name, and the marker "[editable]" for write or "-"
    /// for read.
    /// </summary>
    private sealed record ProposalRepositoryScopeEntry(string Path, string DisplayName, string PermissionMarker);

    /// <summary>
    /// Result of the repository-scope step: instructions on success or a failure message when the
    /// project is missing, plus whether the saved repositories were used after a failed query.
    /// </summary>
    internal sealed record ProposalRepositoryScopeStep(string? Instructions, string? FailureMessage, bool FallbackApplied);

    #endregion
}

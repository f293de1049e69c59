/*
 * Creates proposal sessions. A request is checked (user metadata, type, content language,
 * repository scope) before any I/O. Its texts, images, target projects and path references are
 * then normalized, and everything is folded into a single JSON metadata string, one key per step.
 * The session is created through a manager grain and the resulting update is broadcast. When a
 * chief complaint exists, a background task then initializes the proposal and may start planning.
 * A session id is reserved before creation so that draft images can be tied to the session and
 * links to them rewritten before the session exists.
 */
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Application.Contracts.Sessions;
using CalsaBex.Models;
using Orleans;
using YamlDotNet.Serialization;
using YamlDotNet.Serialization.NamingConventions;
using System.Text.Json;
using System.Text.Json.Nodes;
using Volo.Abp;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.DependencyInjection;
using CalsaBex.DomainServices;
using CalsaBex.Orleans;
using CalsaBex.SignalR;
using CalsaBex.Application.Contracts;
using CalsaBex.Application.DTOs;
using CalsaBex.ClaudeHelper.Services;

namespace CalsaBex.Application.Services;

/// <summary>
/// Registered as transient, so each resolution builds its own path reference normalizer. The only
/// state it keeps is its injected services and that normalizer.
/// </summary>
public sealed class ProposalSessionCreationService : IProposalSessionCreationService, ITransientDependency
{
    private readonly IProjectRepository _projectRepository;
    private readonly IGrainFactory _grainFactory;
    private readonly IRootServiceProvider _rootServiceProvider;
    private readonly IMessageService _messageService;
    private readonly IMonoSpecsService _monoSpecsService;
    private readonly ILogger<ProposalSessionCreationService> _logger;
    /// <summary>
    /// Top-level keys written into the session's metadata JSON object. They are shared by the merge
    /// blocks in CreateAsync.
    /// </summary>
    private const string TargetRepositoriesMetadataKey = "targetRepositories";
    private const string TargetProjectsMetadataKey = "targetProjects";
    private const string TargetRepositoryScopeMetadataKey = "targetRepositoryScope";
    private const string PathReferencesMetadataKey = "pathReferences";
    private const string OriginalChiefComplaintMetadataKey = "originalChiefComplaint";
    /// <summary>
    /// Wait applied inside the background task before the session grain is first called for
    /// initialization.
    /// </summary>
    private const int ProposalInitializationDispatchDelayMilliseconds = 250;
    /// <summary>
    /// Built here rather than injected, because it needs the session repository and vault lookup,
    /// which this class does not otherwise keep.
    /// </summary>
    private readonly SessionPathReferenceNormalizer _pathReferenceNormalizer;

    public ProposalSessionCreationService(
        IProjectRepository projectRepository,
        ISessionRepository sessionRepository,
        IVaultLookup vaultLookup,
        IGrainFactory grainFactory,
        IRootServiceProvider rootServiceProvider,
        IMessageService messageService,
        IMonoSpecsService monoSpecsService,
        ILogger<ProposalSessionCreationService> logger)
    {
        _projectRepository = projectRepository;
        _grainFactory = grainFactory;
        _rootServiceProvider = rootServiceProvider;
        _messageService = messageService;
        _monoSpecsService = monoSpecsService;
        _logger = logger;
        _pathReferenceNormalizer = new SessionPathReferenceNormalizer(_projectRepository, vaultLookup, sessionRepository);
    }

    /// <summary>
    /// Matches "proposal" case-insensitively. For example "Proposal" or "PROPOSAL" give Proposal,
    /// while null, "chat" or any other text gives Chat.
    /// </summary>
    private static CalsaBex.Models.SessionType ResolveRequestedSessionType(string? type)
    {
        return type?.ToLowerInvariant() == "proposal"
            ? CalsaBex.Models.SessionType.Proposal
            : CalsaBex.Models.SessionType.Chat;
    }

    /// <summary>
    /// Returns the response built from the created session. The background initialization is only
    /// queued, so it may still be running or may later fail after this returns; its failures are
    /// logged, not thrown.
    /// </summary>
    public async Task<SessionResponseDto> CreateAsync(
        CreateSessionRequest request,
        Guid? ownerUserId = null,
        SessionOrigin? origin = null,
        CancellationToken cancellationToken = default,
        SessionClientOrigin? clientOrigin = null,
        bool startPlanningAfterOptimization = false)
    {
        // User metadata is checked first, so a bad payload is rejected before any image, project
        // or grain work happens.
        var userMetadataValidationError = SessionUserMetadata.Validate(request.Metadata);
        if (userMetadataValidationError is not null)
        {
            throw new BusinessException(
                "CalsaBex.Session.InvalidUserMetadata",
                userMetadataValidationError,
                logLevel: LogLevel.Warning);
        }

        var sessionType = ResolveRequestedSessionType(request.Type);
        // Chat (including any unrecognized type) is refused here, so everything below handles
        // proposals only.
        if (sessionType != CalsaBex.Models.SessionType.Proposal)
        {
            throw new BusinessException(
                $"Session type '{request.Type}' is not supported in this endpoint. Use the dedicated chat creation endpoint for chat sessions.",
                logLevel: LogLevel.Warning);
        }

        string? proposalContentLanguage;
        try
        {
            // A missing language stays null. A supplied one is normalized, and any
            // ArgumentException from normalizing it is turned into a request error.
            proposalContentLanguage = request.ProposalContentLanguage is null
                ? null
                : ProposalContentLanguage.Normalize(
                    request.ProposalContentLanguage,
                    nameof(request.ProposalContentLanguage));
        }
        catch (ArgumentException exception)
        {
            throw new SessionCreationRequestException(exception.Message);
        }

        var repositoryScope = request.TargetRepositoryScope;
        if (repositoryScope is not null)
        {
            // The scope is validated only when the request supplies one. A null scope adds no
            // metadata.
            var scopeError = TargetRepositoryScopeDto.Validate(repositoryScope, TargetRepositoryScopeMetadataKey);
            if (scopeError is not null)
            {
                throw new SessionCreationRequestException(scopeError);
            }
        }

        var title = SessionCreationSupport.ResolveSessionTitle(request.Title);
        // Blank or whitespace-only complaints become null, which later also skips proposal
        // initialization. Other values are trimmed.
        var chiefComplaint = string.IsNullOrWhiteSpace(request.ChiefComplaint)
            ? null
            : request.ChiefComplaint.Trim();
        var originalChiefComplaint = string.IsNullOrWhiteSpace(request.OriginalChiefComplaint)
            ? null
            : request.OriginalChiefComplaint.Trim();
        // The id is reserved up front because image normalization and link rewriting need the
        // final session id. The same id is passed into the create command.
        var reservedSessionId = SessionId.New();
        List<SessionMessageImageRefDto> normalizedDraftImageRefs;
        try
        {
            // Runs inside its own unit of work. User-facing failures are re-raised as request
            // errors.
            normalizedDraftImageRefs = await _rootServiceProvider.RunInUoWAsync<IImagesDomainService, List<SessionMessageImageRefDto>>(
                imageService => imageService.NormalizeImageReferencesForSessionAsync(
                    reservedSessionId.Value,
                    request.DraftImageRefs,
                    ownerUserId));
        }
        catch (UserFriendlyException exception)
        {
            throw new SessionCreationRequestException(exception.Message);
        }

        // Both the optimized and the original complaint have their draft image links replaced by
        // links to the normalized references. Otherwise they would keep pointing at the draft
        // locations.
        chiefComplaint = SessionCreationSupport.RewriteDraftImageLinks(
            chiefComplaint,
            reservedSessionId.Value,
            request.DraftImageRefs,
            normalizedDraftImageRefs);
        originalChiefComplaint = SessionCreationSupport.RewriteDraftImageLinks(
            originalChiefComplaint,
            reservedSessionId.Value,
            request.DraftImageRefs,
            normalizedDraftImageRefs);

        // Metadata starts as null. Each block below parses the current string into an object, sets
        // one key and serializes it back, so later blocks keep earlier keys.
        var itemMetadata = (string?)null;
        var validRepositories = new List<TargetRepositoryDto>();
        var validTargetProjects = await SessionCreationSupport.NormalizeTargetProjectsAsync(
            _projectRepository,
            _monoSpecsService,
            request.ProjectId,
            request.TargetProjects);
        var normalizedPathReferences = await _pathReferenceNormalizer.NormalizeAsync(
            request.ProjectId,
            request.PathReferences);

        // Null or empty lists leave validRepositories empty. Entries without an access type
        // default to "write", and this default is set directly on the request's own objects.
        if (request.TargetRepositories is { Count: > 0 })
        {
            foreach (var repo in request.TargetRepositories)
            {
                repo.AccessType ??= "write";
            }
            validRepositories = request.TargetRepositories;
        }

        var projectId = CalsaBex.Models.ProjectId.New(request.ProjectId);
        // The command is built without metadata. Metadata is attached further down with a record
        // copy once every key has been merged.
        var createRequest = SessionCreationSupport.BuildSessionCreateCommand(
            request.ProjectId,
            title,
            sessionType,
            chiefComplaint,
            chiefComplaint,
            null,
            null,
            reservedSessionId);

        // Now merge targetRepositories into Metadata
        if (validRepositories.Count > 0)
        {
            var metadataObj = SessionCreationSupport.ParseMetadataObject(itemMetadata);
            // Each repository is stored as an object with path, name, displayName and accessType
            // properties. These names come from the anonymous type.
            metadataObj[TargetRepositoriesMetadataKey] = System.Text.Json.JsonSerializer.SerializeToNode(
                validRepositories.Select(r => new
                {
                    path = r.Path,
                    name = r.Name,
                    displayName = r.DisplayName,
                    accessType = r.AccessType
                }).ToList());
            itemMetadata = metadataObj.ToJsonString();
            _logger.LogInformation(
                "Successfully prepared {Count} target repositories in metadata for proposal create request in project {ProjectId}",
                validRepositories.Count,
                projectId);
        }

        if (repositoryScope is not null)
        {
            var metadataObj = SessionCreationSupport.ParseMetadataObject(itemMetadata);
            metadataObj[TargetRepositoryScopeMetadataKey] = System.Text.Json.JsonSerializer.SerializeToNode(
                new
                {
                    mode = repositoryScope.Mode,
                    accessType = repositoryScope.AccessType
                });
            itemMetadata = metadataObj.ToJsonString();
        }

        if (validTargetProjects.Count > 0)
        {
            var metadataObj = SessionCreationSupport.ParseMetadataObject(itemMetadata);
            // Target projects are stored through their own metadata projection with the repository
            // scope fallback turned off.
            metadataObj[TargetProjectsMetadataKey] = System.Text.Json.JsonSerializer.SerializeToNode(
                validTargetProjects.Select(project => project.ToMetadata(repositoryScopeFallback: false)).ToList());
            itemMetadata = metadataObj.ToJsonString();
            _logger.LogInformation(
                "Successfully prepared {Count} target projects in metadata for proposal create request in project {ProjectId}",
                validTargetProjects.Count,
                projectId);
        }

        if (normalizedPathReferences.Count > 0)
        {
            var metadataObj = SessionCreationSupport.ParseMetadataObject(itemMetadata);
            metadataObj[PathReferencesMetadataKey] = System.Text.Json.JsonSerializer.SerializeToNode(
                normalizedPathReferences);
            itemMetadata = metadataObj.ToJsonString();
        }

        // Each helper takes the current JSON string and returns an updated one, so the order here
        // decides the sequence in which keys are written.
        itemMetadata = UpsertOriginalChiefComplaintMetadata(itemMetadata, originalChiefComplaint);
        itemMetadata = SessionUserMetadata.Write(itemMetadata, request.Metadata);
        itemMetadata = SessionCreationSupport.UpsertScheduledPlanOrigin(itemMetadata, origin);
        itemMetadata = SessionCreationSupport.UpsertCreatedByClient(itemMetadata, clientOrigin);
        var creationMetadataObj = SessionCreationSupport.ParseMetadataObject(itemMetadata);
        // Set to true only when all of these hold: planning after optimization was requested,
        // there is no origin, the client kind is not "cli" (in any casing), and the request's flag
        // is unset or true. For example, a CLI client with the flag set to true still gets false.
        creationMetadataObj["autoGenerateProposal"] = startPlanningAfterOptimization
            && origin is null
            && !string.Equals(clientOrigin?.Kind, "cli", StringComparison.OrdinalIgnoreCase)
            && request.AutoGenerateProposal.GetValueOrDefault(true);
        itemMetadata = creationMetadataObj.ToJsonString();

        createRequest = createRequest with
        {
            Metadata = itemMetadata
        };

        // The session is created through the manager grain. Its returned record supplies the id,
        // project path and metadata used from here on.
        var createdSession = await SessionCreationSupport.CreateSessionThroughManagerAsync(
            _grainFactory,
            createRequest);
        var sessionId = createdSession.SessionId;
        var projectPath = createdSession.ProjectPath;

        var responseDto = SessionCreationSupport.BuildCreateSessionResponse(createdSession);
        // The update is broadcast before initialization is queued, so clients see the session
        // before any background work starts.
        await _messageService.SendSessionUpdatedAsync(sessionId, responseDto);

        // With no complaint there is nothing to initialize, and the session is returned as
        // created.
        if (!string.IsNullOrEmpty(chiefComplaint))
        {
            var initializationCommand = new ProposalSessionInitializationCommand
            {
                SessionId = sessionId,
                Title = title,
                ChiefComplaint = chiefComplaint,
                ProjectPath = projectPath,
                IsDefaultTitle = request.IsDefaultTitle,
                OriginalChiefComplaint = originalChiefComplaint,
                SessionMetadataSnapshot = createdSession.Metadata,
                ProposalContentLanguage = proposalContentLanguage
            };
            // This reads the flag back from the metadata the created session returned, not from
            // the local value computed above.
            var automaticGenerationEnabled = IsAutomaticGenerationEnabled(initializationCommand);
            // Planning starts after optimization only if it was requested, the stored flag is true
            // and a content language exists. Initialization is queued in every case.
            QueueProposalInitialization(
                initializationCommand,
                startPlanningAfterOptimization
                    && automaticGenerationEnabled
                    && HasProposalContentLanguage(sessionId, proposalContentLanguage));
        }

        return responseDto;
    }

    /// <summary>
    /// Returns true only when the snapshot is a JSON object whose autoGenerateProposal is a real
    /// boolean true. A string "true", a missing key, a blank snapshot or malformed JSON all return
    /// false with a warning.
    /// </summary>
    private bool IsAutomaticGenerationEnabled(ProposalSessionInitializationCommand command)
    {
        try
        {
            if (!string.IsNullOrWhiteSpace(command.SessionMetadataSnapshot))
            {
                using var document = JsonDocument.Parse(command.SessionMetadataSnapshot);
                if (document.RootElement.ValueKind == JsonValueKind.Object
                    && document.RootElement.TryGetProperty("autoGenerateProposal", out var value)
                    && value.ValueKind is JsonValueKind.True or JsonValueKind.False)
                {
                    return value.GetBoolean();
                }
            }
        }
        catch (JsonException exception)
        {
            _logger.LogWarning(
                exception,
                "Proposal session {SessionId} has invalid creation metadata; automatic generation will not start",
                command.SessionId.Value);
            return false;
        }

        _logger.LogWarning(
            "Proposal session {SessionId} has a missing or invalid autoGenerateProposal value in creation metadata; automatic generation will not start",
            command.SessionId.Value);
        return false;
    }

    /// <summary>
    /// A null or blank language returns false and logs why planning will not start.
    /// </summary>
    private bool HasProposalContentLanguage(SessionId sessionId, string? proposalContentLanguage)
    {
        if (!string.IsNullOrWhiteSpace(proposalContentLanguage))
        {
            return true;
        }

        _logger.LogWarning(
            "Proposal session {SessionId} was created without a proposal content language; " +
            "planning will not start after optimization",
            sessionId.Value);
        return false;
    }

    private void QueueProposalInitialization(
        ProposalSessionInitializationCommand command,
        bool startPlanningAfterOptimization)
    {
        // Fire-and-forget: the caller does not wait, and any exception inside is caught and logged
        // here instead of being observed by the caller.
        _ = Task.Run(async () =>
        {
            try
            {
                // The short pause runs before any grain call for this session.
                await Task.Delay(ProposalInitializationDispatchDelayMilliseconds);

                // The grain factory is resolved from the root provider each time a delegate runs,
                // rather than captured from this instance's fields.
                Func<ProposalSessionInitializationCommand, Task<bool>> initializeAsync = attemptCommand =>
                    _rootServiceProvider
                        .GetRequiredService<IGrainFactory>()
                        .GetSessionGrain(attemptCommand.SessionId)
                        .InitializeProposalSessionAsync(attemptCommand);
                // Generation always requires drafting and uses the configured planning directions,
                // with the language taken from the command.
                Func<SessionId, Task> generateAsync = sessionId => _rootServiceProvider
                    .GetRequiredService<IGrainFactory>()
                    .GetSessionGrain(sessionId)
                    .GenerateProposalAsync(sessionId, new GenerateProposalOperationOptions
                    {
                        ProposalContentLanguage = command.ProposalContentLanguage,
                        RequireDrafting = true,
                        UseConfiguredPlanningDirections = true
                    });
                // The frontend setting is read fresh inside a unit of work each time this is
                // called. It defaults to true when no cached snapshot exists.
                Func<Task<bool>> readCurrentSetting = () => _rootServiceProvider
                    .RunInUoWAsync<IFrontendConfigAppService, bool>(async frontendConfig =>
                    {
                        var cached = await frontendConfig.GetAsync();
                        return cached.Snapshot?.GeneralSettings
                            .AutoStartPlanningAfterDescriptionOptimization ?? true;
                    });
                // The automation receives the initialize, generate, setting-read and delay steps
                // as delegates. How they are sequenced and retried is decided by its RunAsync.
                var automation = new ProposalCreationAutomation(
                    initializeAsync,
                    generateAsync,
                    readCurrentSetting,
                    delay: wait => Task.Delay(wait),
                    logger: _logger);
                await automation.RunAsync(command, startPlanningAfterOptimization);
            }
            catch (Exception exception)
            {
                _logger.LogError(exception,
                    "Failed to run proposal creation automation for session {SessionId}",
                    command.SessionId.Value);
            }
        });
    }

    /// <summary>
    /// A null or blank original complaint leaves the metadata unchanged, so no empty key is
    /// written. Otherwise the trimmed text is stored under its key.
    /// </summary>
    private static string? UpsertOriginalChiefComplaintMetadata(string? metadata, string? originalChiefComplaint)
    {
        if (string.IsNullOrWhiteSpace(originalChiefComplaint))
        {
            return metadata;
        }

        var metadataObj = SessionCreationSupport.ParseMetadataObject(metadata);
        metadataObj[OriginalChiefComplaintMetadataKey] = originalChiefComplaint.Trim();
        return metadataObj.ToJsonString();
    }
}

/*
 * Serves session messaging requests through the session grain, the message bucket grain and
 * several repositories. It pages message history, posts chat messages now or on a schedule, and
 * cancels runs, queued messages and scheduled messages. It also steers runs, renders a
 * convert-to-proposal prompt and accepts proposal annotations. Most public methods check that the
 * session exists, through the repository or a grain snapshot, before their try block, so not-found
 * errors reach the caller unchanged; failures inside the try are logged and reported as 500.
 * Posting runs a fixed pipeline: it normalizes image and path references, rewrites draft image
 * links, builds metadata, re-validates the bound chat hero, then sends or schedules the message.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Orleans;
using CalsaBex.Application.DTOs;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Application.Contracts.Sessions;
using CalsaBex.Application.Contracts;
using CalsaBex.ClaudeHelper.AI.Prompts;
using CalsaBex.DomainServices;
using CalsaBex.Models;
using CalsaBex.Orleans;
using CalsaBex.SignalR;
using Volo.Abp.Users;

namespace CalsaBex.Application.Services;

/// <summary>
/// Application service implementation for session message management operations.
/// Follows ABP conventions with ISessionMessagingAppService interface.
/// </summary>
public sealed class SessionMessagingAppService : ISessionMessagingAppService
{
    private readonly ISessionRepository _sessionRepository;
    private readonly IProjectRepository _projectRepository;
    private readonly IVaultLookup _vaultLookup;
    private readonly IHeroRepository _heroRepository;
    private readonly IGrainFactory _grainFactory;
    private readonly IImagesDomainService _imagesDomainService;
    private readonly IPromptProvider _promptProvider;
    private readonly IMessageService _messageService;
    private readonly ILogger<SessionMessagingAppService> _logger;
    /// <summary>
    /// Kept so that ICurrentUser can be resolved at each access of CurrentUserId rather than at
    /// construction.
    /// </summary>
    private readonly IServiceProvider _serviceProvider;
    /// <summary>
    /// Its Latest reading is one input to the due time for messages scheduled by session-reset
    /// offset.
    /// </summary>
    private readonly ITokenMonitorUsageMonitor _tokenMonitor;
    /// <summary>
    /// chatBinding is the object in the session's metadata JSON that holds heroId. heroId is also
    /// the key written into per-message metadata, and pathReferences holds the serialized
    /// normalized path references.
    /// </summary>
    private const string ChatBindingMetadataKey = "chatBinding";
    private const string ChatHeroIdMetadataKey = "heroId";
    private const string PathReferencesMetadataKey = "pathReferences";
    /// <summary>
    /// Paging defaults: page 1 with 50 items. Page sizes are clamped into 1..200, and any order
    /// value other than "asc" (case-insensitive) is treated as descending.
    /// </summary>
    private const int DefaultMessagePage = 1;
    private const int DefaultMessagePageSize = 50;
    private const int MaxMessagePageSize = 200;
    private const string DefaultMessageOrder = "desc";
    private const string AscendingMessageOrder = "asc";
    /// <summary>
    /// With the "bootstrap" history scope, history is filtered by the session's own type. Any other
    /// scope, including null, filters as if the session were a chat.
    /// </summary>
    private const string BootstrapHistoryScope = "bootstrap";

    /// <summary>
    /// Returns null when no ICurrentUser service is registered or the current user has no Id.
    /// </summary>
    private Guid? CurrentUserId => _serviceProvider.GetService<ICurrentUser>()?.Id;

    public SessionMessagingAppService(
        ISessionRepository sessionRepository,
        IProjectRepository projectRepository,
        IVaultLookup vaultLookup,
        IHeroRepository heroRepository,
        IGrainFactory grainFactory,
        IImagesDomainService imagesDomainService,
        IPromptProvider promptProvider,
        IMessageService messageService,
        ILogger<SessionMessagingAppService> logger,
        IServiceProvider serviceProvider,
        ITokenMonitorUsageMonitor tokenMonitor)
    {
        _sessionRepository = sessionRepository;
        _projectRepository = projectRepository;
        _vaultLookup = vaultLookup;
        _heroRepository = heroRepository;
        _grainFactory = grainFactory;
        _imagesDomainService = imagesDomainService;
        _promptProvider = promptProvider;
        _messageService = messageService;
        _logger = logger;
        _serviceProvider = serviceProvider;
        _tokenMonitor = tokenMonitor;
    }

    /// <summary>
    /// Delegates to the shared session-creation helper, so metadata is parsed the same way here as
    /// when sessions are created.
    /// </summary>
    private static JsonObject ParseMetadataObject(string? metadata) => SessionCreationSupport
        .ParseMetadataObject(metadata);

    /// <summary>
    /// Follows chatBinding then heroId. A missing level yields null through the null-conditional
    /// chain, and a found value is trimmed, so {"chatBinding":{"heroId":" abc "}} gives "abc".
    /// </summary>
    private static string? GetChatHeroIdFromSessionMetadata(string? metadata) =>
        ParseMetadataObject(metadata)[ChatBindingMetadataKey]?[ChatHeroIdMetadataKey]?.GetValue<string>()?.Trim();

    /// <summary>
    /// Returns null for a blank id. Otherwise it returns the canonical Guid string of an existing,
    /// enabled hero, or throws a 400.
    /// </summary>
    private async Task<string?> ValidateBoundChatHeroAsync(string? heroId)
    {
        if (string.IsNullOrWhiteSpace(heroId))
        {
            return null;
        }

        // An all-zero Guid is rejected with the same message as text that cannot be parsed.
        if (!Guid.TryParse(heroId.Trim(), out var parsedHeroId) || parsedHeroId == Guid.Empty)
        {
            throw new BadHttpRequestException("The hero bound to this chat is no longer available. Please choose another hero.", StatusCodes.Status400BadRequest);
        }

        var hero = await _heroRepository.FindAsync(HeroId.From(parsedHeroId));
        if (hero is null)
        {
            throw new BadHttpRequestException("The hero bound to this chat is no longer available. Please choose another hero.", StatusCodes.Status400BadRequest);
        }

        if (!hero.IsEnabled)
        {
            throw new BadHttpRequestException("The hero bound to this chat is disabled and cannot handle new messages.", StatusCodes.Status400BadRequest);
        }

        // The id is returned in the standard hyphenated "D" format, so a braced or uppercase
        // stored value comes back lowercase, hyphenated and without braces.
        return parsedHeroId.ToString();
    }

    private static string RewriteDraftImageLinks(
        string? content,
        string targetSessionId,
        IReadOnlyList<SessionMessageImageRefDto> originalImageRefs,
        IReadOnlyList<SessionMessageImageRefDto> normalizedImageRefs)
    {
        // The shared helper reports bad draft image links with its own exception type; converting
        // that exception here turns it into a 400 for the HTTP caller.
        try
        {
            return SessionCreationSupport.RewriteDraftImageLinks(
                content,
                targetSessionId,
                originalImageRefs,
                normalizedImageRefs);
        }
        catch (SessionCreationRequestException exception)
        {
            throw new BadHttpRequestException(exception.Message, StatusCodes.Status400BadRequest);
        }
    }

    private Task<IReadOnlyList<PathReferenceDto>> NormalizePathReferencesAsync(
        Guid ownerProjectId,
        IReadOnlyList<PathReferenceDto> pathReferences,
        CancellationToken cancellationToken = default)
    {
        // A new normalizer is built on each call from the three repositories and resolves the
        // references against the session's owning project.
        return new SessionPathReferenceNormalizer(_projectRepository, _vaultLookup, _sessionRepository).NormalizeForRequestAsync(
            ownerProjectId,
            pathReferences,
            cancellationToken);
    }

    /// <summary>
    /// Get paginated messages for a session, ordered by timestamp descending.
    /// </summary>
    public async Task<MessageListResponseDto> GetMessages(Guid sessionId, int page = DefaultMessagePage, int pageSize = DefaultMessagePageSize, string? historyScope = null, string order = DefaultMessageOrder)
    {
        // Convert Guid to SessionId
        var sessionIdValue = SessionId.New(sessionId);

        // Verify session exists
        var session = await SessionServiceSupport.RequireEntityAsync(_sessionRepository, sessionIdValue);

        // The existence check sits above this try, so its not-found error passes through; anything
        // that fails inside is logged and replaced by a generic 500.
        try
        {
            // For example, page -3 becomes 1, pageSize 0 becomes 1 and pageSize 500 becomes 200.
            var normalizedPage = Math.Max(page, 1);
            var normalizedPageSize = Math.Clamp(pageSize, 1, MaxMessagePageSize);

            // The whole stored history is loaded from the message bucket grain and paged in
            // memory.
            var messageBucketGrain = _grainFactory.GetMessageBucketGrain(sessionIdValue);
            var storedMessages = (await messageBucketGrain.GetMessagesAsync())
                .Select(snapshot => snapshot.ToSessionMessage())
                .ToList();
            var allMessages = string.Equals(historyScope, BootstrapHistoryScope, StringComparison.OrdinalIgnoreCase)
                ? HistoricalMessageFilter.SelectVisibleHistory(session.Type, storedMessages)
                : HistoricalMessageFilter.SelectVisibleHistory(SessionType.Chat, storedMessages);

            // Ascending keeps the order the grain and filter produce, without re-sorting.
            // Descending sorts by Timestamp, then by CreationTime and Id, so messages with equal
            // timestamps keep one order across pages.
            var orderedMessages = !string.Equals(order, AscendingMessageOrder, StringComparison.OrdinalIgnoreCase)
                ? allMessages
                    .OrderByDescending(message => message.Timestamp)
                    .ThenByDescending(message => message.CreationTime)
                    .ThenByDescending(message => message.Id)
                    .ToList()
                : allMessages;

            var totalMessages = orderedMessages.Count;
            // For example, 120 messages at 50 per page give ceil(2.4) = 3 pages. An empty history
            // reports 1 page, not 0.
            var totalPages = totalMessages == 0
                ? DefaultMessagePage
                : (int)Math.Ceiling(totalMessages / (double)normalizedPageSize);
            // The index is built from the whole visible history, not only the current page, so the
            // mapper can see tool uses that fall on other pages.
            var toolUses = MessagePayloadMapper.IndexToolUses(allMessages);

            // Get paginated messages
            var messageResponses = orderedMessages
                .Skip((normalizedPage - 1) * normalizedPageSize)
                .Take(normalizedPageSize)
                .Select(message => MessagePayloadMapper.ToMessageResponseDto(message, toolUses))
                .ToList();

            return new MessageListResponseDto
            {
                SessionId = sessionIdValue,
                Page = normalizedPage,
                PageSize = normalizedPageSize,
                TotalCount = totalMessages,
                TotalPages = totalPages,
                Messages = messageResponses
            };
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to get messages for session {SessionId}", sessionId);
            throw ApiFailure.Create(StatusCodes.Status500InternalServerError, new ErrorDto { Error = "Failed to get messages" });
        }
    }

    /// <summary>
    /// Cancel an active session by ID.
    /// </summary>
    public async Task<CalsaBex.Application.Contracts.Sessions.CancelSessionResponseDto> CancelSession(Guid sessionId)
    {
        // Convert Guid to SessionId
        var sessionIdValue = SessionId.New(sessionId);

        // Verify session exists
        await SessionServiceSupport.RequireSnapshotAsync(_grainFactory, sessionIdValue);

        try
        {
            // Get the session grain and call CancelSessionAsync
            var sessionGrain = _grainFactory.GetSessionGrain(sessionIdValue);
            // Only RunId is taken from the grain result. Status is always "Cancelled", and
            // CancelledAt is the server clock when the response is built.
            var cancelResult = await sessionGrain.CancelSessionAsync();

            return new CalsaBex.Application.Contracts.Sessions.CancelSessionResponseDto
            {
                SessionId = sessionId.ToString(),
                Status = "Cancelled",
                CancelledAt = DateTime.UtcNow,
                RunId = cancelResult.RunId
            };
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to cancel session {SessionId}", sessionId);
            throw ApiFailure.Create(StatusCodes.Status500InternalServerError, new ErrorDto { Error = "Failed to cancel session" });
        }
    }

    /// <summary>
    /// Get the current processing and queue status of a session.
    /// </summary>
    public async Task<ProcessingStatusDto> GetProcessingStatus(Guid sessionId)
    {
        // Convert Guid to SessionId
        var sessionIdValue = SessionId.New(sessionId);

        // Verify session exists
        await SessionServiceSupport.RequireSnapshotAsync(_grainFactory, sessionIdValue);

        try
        {
            // Get the session grain and call status methods
            var sessionGrain = _grainFactory.GetSessionGrain(sessionIdValue);
            // Queue state, the processing flag and the start time are read by three separate grain
            // calls.
            var queueStatus = await sessionGrain.GetQueueStatusAsync();
            var isProcessing = await sessionGrain.GetProcessingStatusAsync();
            var processingStartedAt = await sessionGrain.GetProcessingStartedAtAsync();

            // Map queue messages from Orleans type to DTO type
            var queueMessages = queueStatus.Messages.Select(m => new QueueMessageSummaryDto
            {
                Index = m.Index,
                Mode = (int)m.Mode,
                QueuedAt = m.QueuedAt,
                ContentPreview = m.ContentPreview,
                ExecutionMessageId = m.ExecutionMessageId,
                CanSteer = m.CanSteer
            }).ToList();

            // Scheduled entries have no queue index, so Index is their position in the
            // ScheduledMessages list. They are never steerable and carry their due time and id,
            // which CancelScheduledMessage accepts.
            var scheduledMessages = queueStatus.ScheduledMessages.Select((m, index) => new QueueMessageSummaryDto
            {
                Index = index,
                Mode = (int)m.Mode,
                QueuedAt = m.CreatedAt,
                ContentPreview = m.ContentPreview,
                CanSteer = false,
                Scheduled = true,
                DueAtUtc = m.DueAtUtc,
                ScheduledMessageId = m.Id,
            }).ToList();

            return new ProcessingStatusDto
            {
                SessionId = sessionId.ToString(),
                IsProcessing = isProcessing,
                QueuedMessageCount = queueStatus.Count,
                ProcessingStartedAt = processingStartedAt,
                QueueMessages = queueMessages,
                ScheduledMessageCount = queueStatus.ScheduledMessages.Count,
                ScheduledMessages = scheduledMessages,
            };
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to get processing status for session {SessionId}", sessionId);
            throw ApiFailure.Create(StatusCodes.Status500InternalServerError, new ErrorDto { Error = "Failed to get processing status" });
        }
    }

    public async Task<CancelScheduledMessageDto> CancelScheduledMessage(Guid sessionId, Guid scheduledMessageId)
    {
        var sessionIdValue = SessionId.New(sessionId);
        await SessionServiceSupport.RequireEntityAsync(_sessionRepository, sessionIdValue);

        // The result is built inside the try but checked after it, so the 400 for a missing
        // scheduled message escapes the catch-all instead of becoming a 500.
        CancelScheduledMessageDto result;
        try
        {
            var sessionGrain = _grainFactory.GetSessionGrain(sessionIdValue);
            var cancelled = await sessionGrain.CancelScheduledMessageAsync(scheduledMessageId);
            // The queue is read after the cancel, so the remaining count already reflects the
            // removal.
            var queueStatus = await sessionGrain.GetQueueStatusAsync();

            result = new CancelScheduledMessageDto
            {
                SessionId = sessionId.ToString(),
                Success = cancelled,
                ScheduledMessageId = scheduledMessageId.ToString(),
                RemainingScheduledCount = queueStatus.ScheduledMessages.Count,
                Message = cancelled
                    ? $"Scheduled message {scheduledMessageId} cancelled successfully"
                    : $"No waiting scheduled message {scheduledMessageId} was found",
            };
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to cancel scheduled message {ScheduledMessageId} for session {SessionId}", scheduledMessageId, sessionId);
            throw ApiFailure.Create(StatusCodes.Status500InternalServerError, new ErrorDto { Error = "Failed to cancel scheduled message" });
        }

        // On failure the 400 body is the same DTO, whose Message names the scheduled id that was
        // not found.
        if (!result.Success)
        {
            throw ApiFailure.Create(StatusCodes.Status400BadRequest, result);
        }

        return result;
    }

    /// <summary>
    /// Cancel a pending message from the session queue by its index.
    /// </summary>
    public async Task<CancelPendingMessageDto> CancelPendingMessage(Guid sessionId, int queueIndex)
    {
        // Convert Guid to SessionId
        var sessionIdValue = SessionId.New(sessionId);

        // Verify session exists
        await SessionServiceSupport.RequireEntityAsync(_sessionRepository, sessionIdValue);

        // A negative index is rejected before the grain is touched, with the same DTO shape as the
        // other responses.
        if (queueIndex < 0)
        {
            throw ApiFailure.Create(StatusCodes.Status400BadRequest, new CancelPendingMessageDto
            {
                SessionId = sessionId.ToString(),
                Success = false,
                QueueIndex = queueIndex,
                RemainingCount = 0,
                Message = "Queue index cannot be negative"
            });
        }

        CancelPendingMessageDto failedResponse;
        try
        {
            // Get the session grain and call CancelPendingMessageAsync
            var sessionGrain = _grainFactory.GetSessionGrain(sessionIdValue);
            var cancelled = await sessionGrain.CancelPendingMessageAsync(queueIndex);
            var queueStatus = await sessionGrain.GetQueueStatusAsync();

            // Success returns from inside the try. A failure DTO is carried out of the try so that
            // its 400 is not swallowed by the catch.
            if (cancelled)
            {
                return new CancelPendingMessageDto
                {
                    SessionId = sessionId.ToString(),
                    Success = true,
                    QueueIndex = queueIndex,
                    RemainingCount = queueStatus.Count,
                    Message = $"Message at position {queueIndex} cancelled successfully"
                };
            }

            // For example, index 7 against a queue of 3 yields "Invalid queue index: 7. Queue
            // size: 3".
            failedResponse = new CancelPendingMessageDto
            {
                SessionId = sessionId.ToString(),
                Success = false,
                QueueIndex = queueIndex,
                RemainingCount = queueStatus.Count,
                Message = $"Invalid queue index: {queueIndex}. Queue size: {queueStatus.Count}"
            };
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to cancel pending message for session {SessionId}, index {QueueIndex}", sessionId, queueIndex);
            throw ApiFailure.Create(StatusCodes.Status500InternalServerError, new CancelPendingMessageDto
            {
                SessionId = sessionId.ToString(),
                Success = false,
                QueueIndex = queueIndex,
                RemainingCount = 0,
                Message = "Failed to cancel message"
            });
        }

        throw ApiFailure.Create(StatusCodes.Status400BadRequest, failedResponse);
    }

    public async Task<SessionSteerResponseDto> SteerSession(Guid sessionId, SessionSteerRequestDto request)
    {
        var sessionIdValue = SessionId.New(sessionId);
        await SessionServiceSupport.RequireEntityAsync(_sessionRepository, sessionIdValue);

        // A null request or blank content gives a 400 business exception. The session check runs
        // first, so an unknown session takes precedence over empty content.
        if (string.IsNullOrWhiteSpace(request?.Content))
        {
            throw new Volo.Abp.BusinessException(ApiFailure.CodeFor(StatusCodes.Status400BadRequest), "Steer content is required.");
        }

        var sessionGrain = _grainFactory.GetSessionGrain(sessionIdValue);
        // A new 32-digit hex id ("N" format) is generated for every call and passed to the grain
        // with the content. This method has no try block, so grain exceptions propagate unchanged.
        var result = await sessionGrain.SteerRunAsync(request.Content, Guid.NewGuid().ToString("N"));
        return new SessionSteerResponseDto
        {
            Outcome = ToSteerOutcomeValue(result.Outcome),
            MessageId = result.MessageId,
        };
    }

    public async Task<QueuedMessageSteerResponseDto> SteerQueuedMessage(Guid sessionId, int queueIndex, QueuedMessageSteerRequestDto request)
    {
        var sessionIdValue = SessionId.New(sessionId);
        await SessionServiceSupport.RequireEntityAsync(_sessionRepository, sessionIdValue);

        if (queueIndex < 0)
        {
            throw new Volo.Abp.BusinessException(ApiFailure.CodeFor(StatusCodes.Status400BadRequest), "Queue index cannot be negative");
        }

        var sessionGrain = _grainFactory.GetSessionGrain(sessionIdValue);
        // A null request sends an empty execution message id to the grain.
        var outcome = await sessionGrain.SteerQueuedMessageAsync(queueIndex, request?.ExecutionMessageId ?? string.Empty);
        return new QueuedMessageSteerResponseDto
        {
            Outcome = ToQueuedSteerOutcomeValue(outcome),
        };
    }

    /// <summary>
    /// Every outcome other than Steered, including NotFound, is reported as "queued" for
    /// session-level steering.
    /// </summary>
    private static string ToSteerOutcomeValue(SessionSteerOutcome outcome) => outcome switch
    {
        SessionSteerOutcome.Steered => "steered",
        _ => "queued",
    };

    /// <summary>
    /// Queued-message steering reports all three named outcomes; any other value maps to
    /// "notSteerable".
    /// </summary>
    private static string ToQueuedSteerOutcomeValue(SessionSteerOutcome outcome) => outcome switch
    {
        SessionSteerOutcome.Steered => "steered",
        SessionSteerOutcome.Queued => "queued",
        SessionSteerOutcome.NotFound => "notFound",
        _ => "notSteerable",
    };

    public async Task<PostMessageResponseDto> PostMessage(Guid sessionId, PostMessageRequest request)
    {
        return await InternalPostMessage(_sessionRepository, _grainFactory, sessionId, request);
    }

    public async Task<ConvertToProposalCalreroSkillPromptResponseDto> GetConvertToProposalCalreroSkillPrompt(Guid sessionId, string? locale = null)
    {
        var sessionIdValue = SessionId.New(sessionId);
        // The session is read from its grain snapshot. Only chat sessions can get this prompt; any
        // other type is rejected with a 400.
        var session = await SessionServiceSupport.RequireSnapshotAsync(_grainFactory, sessionIdValue);

        if (session.Type != SessionType.Chat)
        {
            throw ApiFailure.Create(StatusCodes.Status400BadRequest, new ErrorDto
            {
                Error = "Convert to proposal with the Calrero skill is only available for chat sessions"
            });
        }

        string? prompt;
        // A provider failure does not fail the request. It is logged and treated like a missing
        // prompt, and a null locale is passed as an empty string.
        try
        {
            prompt = await _promptProvider.GetConvertToProposalCalreroSkillPromptAsync(
                session.Title,
                session.ProjectId.ToString(),
                locale ?? string.Empty);
        }
        catch (Exception exception)
        {
            _logger.LogError(exception, "Failed to render the convert-to-proposal prompt for session {SessionId}", sessionId);
            prompt = null;
        }

        // A null, empty or whitespace prompt returns a normal response with outcome
        // "promptUnavailable" and no prompt text.
        if (string.IsNullOrWhiteSpace(prompt))
        {
            _logger.LogWarning("The convert-to-proposal prompt is unavailable for session {SessionId}", sessionId);
            return new ConvertToProposalCalreroSkillPromptResponseDto
            {
                Outcome = "promptUnavailable"
            };
        }

        return new ConvertToProposalCalreroSkillPromptResponseDto
        {
            Outcome = "ready",
            Prompt = prompt
        };
    }

    /// <summary>
    /// Only Readonly is kept as requested. Every other mode value, including undefined enum values, is
    /// sent as Edit.
    /// </summary>
    private static MessageMode NormalizeRequestedMessageMode(MessageMode requestedMode)
    {
        return requestedMode == MessageMode.Readonly
            ? MessageMode.Readonly
            : MessageMode.Edit;
    }

    private async Task<PostMessageResponseDto> InternalPostMessage(ISessionRepository sessionRepository, IGrainFactory grainFactory, Guid sessionId, PostMessageRequest request)
    {
        var sessionIdValue = SessionId.New(sessionId);

        // Load session snapshot (without mutating)
        var session = await SessionServiceSupport.TryGetSnapshotAsync(_grainFactory, sessionIdValue);
        if (session is null)
        {
            throw new BadHttpRequestException(
                $"Session with ID '{sessionId}' not found",
                StatusCodes.Status404NotFound);
        }

        Dictionary<string, string>? metadata = null;

        // Images are normalized before the content rewrite because that rewrite needs both the
        // original and the normalized image lists to map draft links to this session.
        var normalizedImageRefs = await NormalizeChatImageReferencesAsync(sessionIdValue, request.ImageRefs);
        var normalizedPathReferences = await NormalizePathReferencesAsync(session.ProjectId.Value, request.PathReferences);
        var effectiveContent = RewriteDraftImageLinks(
            request.Content,
            sessionIdValue.Value,
            request.ImageRefs,
            normalizedImageRefs);

        // Path references alone do not make a message. Blank content with no surviving image refs
        // is rejected.
        if (string.IsNullOrWhiteSpace(effectiveContent) && normalizedImageRefs.Count == 0)
        {
            throw new BadHttpRequestException("Message content or imageRefs is required.", StatusCodes.Status400BadRequest);
        }

        // The metadata dictionary is created only when needed, with case-insensitive keys. It
        // stays null when there are no images or path references, and the hero key may still be
        // added later.
        if (normalizedImageRefs.Count > 0)
        {
            metadata ??= new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            metadata["chatImageRefs"] = JsonSerializer.Serialize(normalizedImageRefs);
        }

        if (normalizedPathReferences.Count > 0)
        {
            metadata ??= new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            metadata[PathReferencesMetadataKey] = JsonSerializer.Serialize(normalizedPathReferences);
        }

        var requestedMode = NormalizeRequestedMessageMode(request.Mode);

        // A reset offset takes precedence over an explicit time. ResolveSessionResetAnchor rejects
        // a request that carries both, so the explicit-time branch only runs on its own.
        if (request.SessionResetOffsetMinutes is { } offsetMinutes)
        {
            var dueAtUtc = ResolveSessionResetAnchor(request, session, offsetMinutes);
            return await ScheduleChatMessageToSessionAsync(
                grainFactory,
                sessionIdValue,
                session,
                effectiveContent ?? string.Empty,
                requestedMode,
                metadata,
                dueAtUtc);
        }

        if (request.ScheduledAtUtc is { } scheduledAtUtc)
        {
            return await ScheduleChatMessageToSessionAsync(
                grainFactory,
                sessionIdValue,
                session,
                effectiveContent ?? string.Empty,
                requestedMode,
                metadata,
                scheduledAtUtc);
        }

        // With neither scheduling field set, the message is sent at once through the session
        // grain.
        await SendChatMessageToSessionAsync(grainFactory, sessionIdValue, session, effectiveContent ?? string.Empty, requestedMode, metadata);

        return new PostMessageResponseDto { Message = "Message sent successfully" };
    }

    private async Task SendChatMessageToSessionAsync(
        IGrainFactory grainFactory,
        SessionId sessionIdValue,
        SessionResponseDto session,
        string content,
        MessageMode mode,
        Dictionary<string, string>? metadata)
    {
        var sessionGrain = grainFactory.GetSessionGrain(sessionIdValue);
        // The hero metadata is applied before sending, so a missing or disabled bound hero stops
        // the message with a 400.
        metadata = await ApplyStoredChatHeroMetadataAsync(grainFactory, sessionIdValue, session, metadata);

        await sessionGrain.SendInteractiveChatMessageAsync(content, mode, metadata);
    }

    private async Task<PostMessageResponseDto> ScheduleChatMessageToSessionAsync(
        IGrainFactory grainFactory,
        SessionId sessionIdValue,
        SessionResponseDto session,
        string content,
        MessageMode mode,
        Dictionary<string, string>? metadata,
        DateTime scheduledAtUtc)
    {
        // The due time is normalized before any grain or hero lookup, so a time of Unspecified
        // kind is rejected without touching the grain.
        var dueAtUtc = NormalizeScheduledAtUtc(scheduledAtUtc);
        var sessionGrain = grainFactory.GetSessionGrain(sessionIdValue);
        metadata = await ApplyStoredChatHeroMetadataAsync(grainFactory, sessionIdValue, session, metadata);

        try
        {
            var scheduledMessage = await sessionGrain.ScheduleChatMessageAsync(new ScheduleChatMessageCommand
            {
                Content = content,
                Mode = mode,
                Metadata = metadata,
                InteractiveUserInput = true,
                DueAtUtc = dueAtUtc,
            });

            return new PostMessageResponseDto
            {
                Message = "Message scheduled successfully",
                ScheduledMessageId = scheduledMessage.Id,
                DueAtUtc = scheduledMessage.DueAtUtc,
            };
        }
        catch (Volo.Abp.BusinessException exception) when (exception.Code?.StartsWith("PCode.Session.ScheduledMessage.", StringComparison.Ordinal) == true)
        {
            throw new BadHttpRequestException(exception.Message, StatusCodes.Status400BadRequest);
        }
    }

    private DateTime ResolveSessionResetAnchor(PostMessageRequest request, SessionResponseDto session, int offsetMinutes)
    {
        // Setting both scheduling fields is refused with a code under the same scheduled-message
        // prefix.
        if (request.ScheduledAtUtc is not null)
        {
            throw new Volo.Abp.BusinessException(
                "PCode.Session.ScheduledMessage.ResetAnchor.TimeAndAnchor",
                "Send either scheduledAtUtc or sessionResetOffsetMinutes, not both.");
        }

        // The offered offsets come from ScheduledMessageResetAnchor and are attached to the error
        // as comma-joined data.
        if (!ScheduledMessageResetAnchor.IsOfferedOffset(offsetMinutes))
        {
            throw new Volo.Abp.BusinessException(
                    "PCode.Session.ScheduledMessage.ResetAnchor.OffsetNotOffered",
                    "The session reset offset must be 1, 3 or 5 minutes.")
                .WithData("OfferedOffsetMinutes", string.Join(",", ScheduledMessageResetAnchor.OfferedOffsetMinutes));
        }

        // The decision combines the latest token usage reading, the executor type resolved for
        // this session's scheduled sends, the offset and the current UTC time.
        var decision = ScheduledMessageResetAnchor.Resolve(
            _tokenMonitor.Latest,
            SessionStageExecutorResolver.ResolveScheduledSendExecutorType(session),
            offsetMinutes,
            DateTimeOffset.UtcNow);
        // A refusal is turned into a business exception whose code and message come from
        // ScheduledMessageResetAnchorErrors, with the requested offset attached.
        if (decision.Refusal is { } refusal)
        {
            throw new Volo.Abp.BusinessException(
                    ScheduledMessageResetAnchorErrors.CodeOf(refusal),
                    ScheduledMessageResetAnchorErrors.MessageOf(refusal))
                .WithData("SessionResetOffsetMinutes", offsetMinutes);
        }

        // When there is no refusal, DueAtUtc is expected to be set. UtcDateTime yields a Utc-kind
        // value, which NormalizeScheduledAtUtc passes through unchanged.
        return decision.DueAtUtc!.Value.UtcDateTime;
    }

    private static DateTime NormalizeScheduledAtUtc(DateTime scheduledAtUtc)
    {
        // A Utc value is kept, and a Local value is converted with the server's time zone, so
        // 09:30 Local on a UTC+2 server becomes 07:30 Utc. Unspecified kind is rejected.
        return scheduledAtUtc.Kind switch
        {
            DateTimeKind.Utc => scheduledAtUtc,
            DateTimeKind.Local => scheduledAtUtc.ToUniversalTime(),
            _ => throw new BadHttpRequestException("scheduledAtUtc must include an explicit UTC offset, for example 2026-11-02T01:30:00Z.", StatusCodes.Status400BadRequest),
        };
    }

    private async Task<Dictionary<string, string>?> ApplyStoredChatHeroMetadataAsync(
        IGrainFactory grainFactory,
        SessionId sessionIdValue,
        SessionResponseDto session,
        Dictionary<string, string>? metadata)
    {
        // The hero binding held by the session grain wins. The session metadata's
        // chatBinding.heroId is only a fallback.
        var storedHeroId = (await grainFactory.GetSessionGrain(sessionIdValue).GetChatHeroAsync())?.HeroId
            ?? GetChatHeroIdFromSessionMetadata(session.Metadata);
        if (!string.IsNullOrWhiteSpace(storedHeroId))
        {
            metadata ??= new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            // Any heroId already in the metadata is overwritten with the validated canonical id.
            metadata[ChatHeroIdMetadataKey] = await ValidateBoundChatHeroAsync(storedHeroId)
                ?? throw new BadHttpRequestException("Stored chat hero is invalid.", StatusCodes.Status400BadRequest);
        }

        // Returns the caller's dictionary when one was given, a new one when only a hero was
        // found, or null when there was neither.
        return metadata;
    }

    private async Task<List<SessionMessageImageRefDto>> NormalizeChatImageReferencesAsync(SessionId sessionId, List<SessionMessageImageRefDto>? imageRefs)
    {
        try
        {
            // The current user id may be null, and it is passed through as is. Any
            // UserFriendlyException the service raises is converted to a 400 with the same
            // message.
            return await _imagesDomainService.NormalizeImageReferencesForSessionAsync(sessionId.Value, imageRefs, CurrentUserId);
        }
        catch (Volo.Abp.UserFriendlyException exception)
        {
            throw new BadHttpRequestException(
                exception.Message,
                StatusCodes.Status400BadRequest);
        }
    }

    public async Task<AnnotationSubmissionResponseDto> SubmitAnnotations(Guid sessionId, AnnotationSubmissionDto request)
    {
        // Convert Guid to SessionId
        var sessionIdValue = SessionId.New(sessionId);

        // Verify session exists and get it
        var session = await SessionServiceSupport.RequireSnapshotAsync(_grainFactory, sessionIdValue);

        // Verify session type is Proposal (validation that doesn't need full context)
        if (session.Type != SessionType.Proposal)
        {
            // The checks run in order: proposal type, proposal name, at least one file, a positive
            // total, then a non-blank SessionId in the body. Each returns a 400 with a single
            // error.
            throw ApiFailure.Create(StatusCodes.Status400BadRequest, new { Error = "Annotations can only be submitted for proposal sessions" });
        }

        // Verify proposal name exists (required for processing annotations)
        if (string.IsNullOrWhiteSpace(session.ProposalName))
        {
            throw ApiFailure.Create(StatusCodes.Status400BadRequest, new { Error = "Proposal name is required before processing annotations" });
        }

        // Validate request
        if (request.Files == null || request.Files.Count == 0)
        {
            throw ApiFailure.Create(StatusCodes.Status400BadRequest, new { Error = "At least one file with annotations must be provided" });
        }

        if (request.TotalAnnotations <= 0)
        {
            throw ApiFailure.Create(StatusCodes.Status400BadRequest, new { Error = "Total annotations count must be greater than 0" });
        }

        if (string.IsNullOrWhiteSpace(request.SessionId))
        {
            throw ApiFailure.Create(StatusCodes.Status400BadRequest, new { Error = "Session ID is required" });
        }

        // Validate file paths and annotation data
        var validationErrors = new List<string>();
        // Errors are collected across all files and blocks, so a single 400 response lists every
        // problem at once.
        foreach (var file in request.Files)
        {
            if (string.IsNullOrWhiteSpace(file.FilePath))
            {
                validationErrors.Add("File path is required for all files");
                // A file without a path adds one error and skips its other checks, because those
                // messages quote the path.
                continue;
            }

            if (string.IsNullOrWhiteSpace(file.FileName))
            {
                validationErrors.Add($"File name is required for file: {file.FilePath}");
            }

            // Validate block annotations
            foreach (var block in file.BlockAnnotations)
            {
                if (block.StartLineNumber <= 0 || block.EndLineNumber <= 0)
                {
                    validationErrors.Add($"Block start and end line numbers must be greater than 0 for file: {file.FilePath}");
                }

                if (block.StartLineNumber > block.EndLineNumber)
                {
                    validationErrors.Add($"Block start line number must be less than or equal to end line number for file: {file.FilePath}");
                }

                if (string.IsNullOrWhiteSpace(block.BlockType))
                {
                    validationErrors.Add($"Block type cannot be empty for block (lines {block.StartLineNumber}-{block.EndLineNumber}) in file: {file.FilePath}");
                }

                if (string.IsNullOrWhiteSpace(block.AnnotationText))
                {
                    validationErrors.Add($"Annotation text cannot be empty for block (lines {block.StartLineNumber}-{block.EndLineNumber}) in file: {file.FilePath}");
                }

                // A null annotation text has already been reported above, and the null-conditional
                // keeps this length check from throwing. The limit is 1000 characters per block.
                if (block.AnnotationText?.Length > 1000)
                {
                    validationErrors.Add($"Annotation text cannot exceed 1000 characters for block (lines {block.StartLineNumber}-{block.EndLineNumber}) in file: {file.FilePath}");
                }
            }

            // Validate file-level annotations
            if (!string.IsNullOrEmpty(file.FileAnnotation) && file.FileAnnotation.Length > 5000)
            {
                validationErrors.Add($"File-level annotation cannot exceed 5000 characters for file: {file.FilePath}");
            }
        }

        if (validationErrors.Any())
        {
            throw ApiFailure.Create(StatusCodes.Status400BadRequest, new
            {
                Error = "Validation failed",
                Details = validationErrors
            });
        }

        try
        {
            // Get the session grain and call ProcessAnnotationsAsync
            var sessionGrain = _grainFactory.GetSessionGrain(sessionIdValue);
            await sessionGrain.ProcessAnnotationsAsync(request);

            // Fetch updated session after annotation processing to get the latest title
            var updatedSession = await SessionServiceSupport.TryGetSnapshotAsync(_grainFactory, sessionIdValue);

            // A missing snapshot only logs a warning, and the response still reports success.
            if (updatedSession is not null)
            {
                // Send session updated signal
                await _messageService.SendSessionUpdatedAsync(sessionIdValue, updatedSession);
                _logger.LogInformation("SessionUpdated signal sent for session {SessionId} after annotation submission", sessionIdValue);
            }
            else
            {
                _logger.LogWarning("Session {SessionId} not found after annotation processing. Skipping SignalR update.", sessionIdValue);
            }

            // The counts echo the request; TotalAnnotations is the client's value and is not
            // recounted.
            return new AnnotationSubmissionResponseDto
            {
                Message = "Annotation submission queued for processing",
                AnnotationCount = request.TotalAnnotations,
                FileCount = request.Files.Count
            };
        }
        catch (Exception ex)
        {
            // A failure in processing or in sending the signal is logged and reported as a 500.
            _logger.LogError(ex, "Failed to process annotations for session {SessionId}", sessionId);
            throw ApiFailure.Create(StatusCodes.Status500InternalServerError, new ErrorDto { Error = "Failed to process annotations" });
        }
    }
}

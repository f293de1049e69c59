/*
 * Turns each raw Claude CLI response into a stored session message, and builds the chat-image
 * context and user-facing error text around that flow. ProcessClaudeResponseAsync parses the JSON
 * and maps it by message kind. It stamps correlation, hero-snapshot and tool-identity metadata,
 * saves the message in a unit of work, and advances NextBlockOrder in grain state. For user
 * messages it then emits image messages for tool results. Two fields carry state between calls:
 * _claudeTurnHasAssistantText is set by top-level assistant text and read and reset by the result
 * message, and _claudeToolIdentities is filled from tool-use blocks and read for tool results and
 * image emission. Token reporting, broadcasting, locale lookup and image emission log their
 * failures instead of throwing.
 */
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Orleans.Providers;
using Orleans.Runtime;
using Orleans;
using CalsaBex.Application;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Application.Contracts.Localization;
using CalsaBex.ClaudeHelper.AI.Mappers;
using CalsaBex.DomainServices;
using CalsaBex.DomainServices.Contracts;
using CalsaBex.DomainServices.Models;
using ValidationResult = CalsaBex.DomainServices.Models.ValidationResult;
using CalsaBex.DomainServices.Claude;
using CalsaBex.ClaudeHelper.Types;

using CalsaBex.Models;
using CalsaBex.Orleans.Models;
using CalsaBex.SignalR;
using CalsaBex.Telemetry;
using Microsoft.Extensions.DependencyInjection;
using CalsaBex.Application.Services;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;
using System.Text;
using CalsaBex.Application.DTOs;
using CalsaBex.ClaudeHelper.Exceptions;
using CalsaBex.Dlc;

namespace CalsaBex.Orleans;

/// <summary>
/// Internal Orleans grain implementation for session management.
/// </summary>
internal partial class SessionGrain : Grain, ISessionGrain, IResettableGrain, IExecutorStreamMapper
{
    #region Broadcasting Helpers

    /// <summary>
    /// Copies every field from the source item except two: Status and EndedAt take the given
    /// values, and BlocksCompletion is set to false whatever the source held.
    /// </summary>
    private static SessionAgentWorkItemDto CopyAgentWorkItem(
        SessionAgentWorkItemDto item, string status, DateTimeOffset? endedAt) => new()
        {
            Id = item.Id,
            Kind = item.Kind,
            ParentId = item.ParentId,
            Status = status,
            Title = item.Title,
            Detail = item.Detail,
            StartedAt = item.StartedAt,
            EndedAt = endedAt,
            DeadlineAt = item.DeadlineAt,
            Summary = item.Summary,
            Usage = item.Usage,
            ToolUseId = item.ToolUseId,
            BlocksCompletion = false,
        };

    /// <summary>
    /// Maps an executor work item field for field. Usage becomes a new DTO only when the source has
    /// usage; otherwise it stays null.
    /// </summary>
    private static SessionAgentWorkItemDto ToAgentWorkItemDto(ExecutorAgentWorkItem item) => new()
        {
            Id = item.Id,
            Kind = item.Kind,
            ParentId = item.ParentId,
            Status = item.Status,
            Title = item.Title,
            Detail = item.Detail,
            StartedAt = item.StartedAt,
            EndedAt = item.EndedAt,
            DeadlineAt = item.DeadlineAt,
            Summary = item.Summary,
            Usage = item.Usage is null
                ? null
                : new SessionAgentWorkUsageDto
                {
                    TotalTokens = item.Usage.TotalTokens,
                    ToolUses = item.Usage.ToolUses,
                    DurationMs = item.Usage.DurationMs,
                },
            ToolUseId = item.ToolUseId,
            BlocksCompletion = item.BlocksCompletion,
        };

    /// <summary>
    /// Broadcasts the session update event through the <see cref="IMessageService"/> abstraction.
    /// </summary>
    internal async Task BroadcastSessionUpdatedAsync(SessionId sessionId)
    {
        // Any failure, including building the session snapshot, is logged as a warning and not
        // rethrown, so a failed broadcast never fails the caller.
        try
        {
            // The session response is rebuilt from current grain state on each call, so the
            // broadcast carries the latest snapshot.
            var session = await GetSessionResponseAsync();
            await _messageService.SendSessionUpdatedAsync(sessionId, session);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to broadcast session updated event for session {SessionId}", sessionId.Value);
        }
    }

    #endregion

    #region Error Handling Helpers

    /// <summary>
    /// Sends a MessageCompleted event with an error to the session.
    /// </summary>
    /// <param name="sessionId">The session identifier</param>
    /// <param name="error">The error message</param>
    internal async Task SendProposalErrorAsync(SessionId sessionId, string error)
    {
        // The event is created first and its Error set afterwards; the error text is the only
        // content this event carries.
        var errorEvent = MessageCompletedDto.Create(sessionId, 0);
        errorEvent.Error = error;
        await _messageService.SendToSessionAsync(sessionId, errorEvent);
    }

    /// <summary>
    /// Sends a user-friendly notification message about proposal validation failure.
    /// </summary>
    /// <param name="sessionId">The session identifier</param>
    /// <param name="validation">The validation result</param>
    internal async Task SendProposalValidationFailedNotificationAsync(
        SessionId sessionId,
        ValidationResult validation)
    {
        // The locale always resolves, because lookup failures fall back to en-US, so the
        // notification is built even when the AI language can't be read.
        var uiLanguage = await ResolveUserMessageLocaleAsync();
        var errorMessage = new StringBuilder();

        errorMessage.AppendLine(SessionUserMessages.ProposalValidationFailedTitle(uiLanguage));
        errorMessage.AppendLine();
        // ProposalName is taken as non-null here by the null-forgiving operator; nothing in this
        // method checks it.
        errorMessage.AppendLine(SessionUserMessages.ProposalNameLine(uiLanguage, validation.ProposalName!));

        // Missing files are joined with a comma and a space, so ["a.md", "b.md"] becomes "a.md,
        // b.md" inside the localized line.
        if (validation.MissingFiles.Any())
        {
            errorMessage.AppendLine(SessionUserMessages.MissingFilesLine(uiLanguage, string.Join(", ", validation.MissingFiles)));
        }

        // The suggested-name line and the rename advice are added together, and only when a
        // suggested folder name exists.
        if (!string.IsNullOrEmpty(validation.SuggestedFolderName))
        {
            errorMessage.AppendLine(SessionUserMessages.SuggestedFolderNameLine(uiLanguage, validation.SuggestedFolderName));
            errorMessage.AppendLine(SessionUserMessages.RenameFolderLine(uiLanguage, validation.ProposalName!));
        }

        if (!string.IsNullOrEmpty(validation.ErrorDetails))
        {
            errorMessage.AppendLine(SessionUserMessages.ErrorDetailsLine(uiLanguage, validation.ErrorDetails));
        }

        // A blank line separates the diagnosis above from the generic list of solutions below.
        errorMessage.AppendLine();
        errorMessage.AppendLine(SessionUserMessages.ProposalValidationSolutionsHeader(uiLanguage));
        foreach (var solution in SessionUserMessages.ProposalValidationSolutionLines(uiLanguage))
        {
            errorMessage.AppendLine(solution);
        }

        await SendProposalErrorAsync(sessionId, errorMessage.ToString());
    }

    /// <summary>
    /// Returns the effective AI language, or en-US when the lookup throws for any reason, so
    /// callers always get a usable locale.
    /// </summary>
    internal async Task<string> ResolveUserMessageLocaleAsync()
    {
        try
        {
            return await RuntimeContext.GetEffectiveAILanguageAsync();
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to resolve the AI language for a session message; using en-US");
            return "en-US";
        }
    }

    #endregion

    #region Claude Response Processing

    /// <summary>
    /// Reads the JSON list stored under the chatImageRefs metadata key. Missing metadata, a missing
    /// or blank value, malformed JSON or a JSON null all yield an empty list rather than an error.
    /// </summary>
    private static List<SessionMessageImageRefDto> ParsePendingImageReferences(PendingMessage pendingMessage)
    {
        if (pendingMessage.Metadata is null ||
            !pendingMessage.Metadata.TryGetValue("chatImageRefs", out var chatImageRefsJson) ||
            string.IsNullOrWhiteSpace(chatImageRefsJson))
        {
            return [];
        }

        try
        {
            return JsonSerializer.Deserialize<List<SessionMessageImageRefDto>>(chatImageRefsJson, ChatImageJsonOptions) ?? [];
        }
        catch (JsonException)
        {
            return [];
        }
    }

    /// <summary>
    /// Example: with an empty Message and 2 resolved images, a copy with ImageOnlyExecutionPrompt
    /// as its text is returned. With Message "hi", or with 0 images, the input comes back
    /// unchanged.
    /// </summary>
    internal static PendingMessage WithImageOnlyExecutionPrompt(PendingMessage pendingMessage, int resolvedImageCount)
    {
        // Only a message with no text and at least one resolved image gets the placeholder prompt;
        // otherwise it is returned as is.
        if (resolvedImageCount <= 0 || !string.IsNullOrWhiteSpace(pendingMessage.Message))
        {
            return pendingMessage;
        }

        return pendingMessage with { Message = ImageOnlyExecutionPrompt };
    }

    /// <summary>
    /// Works in two passes: it collects session/image id pairs from the image blocks, then resolves
    /// them all in one unit of work and keeps only images whose file exists on disk. The result may
    /// be shorter than the number of image blocks.
    /// </summary>
    private async Task<IReadOnlyList<ChatImageExecutionContextItem>> BuildExecutionImageContextsAsync(
        CalsaBex.DomainServices.SessionMessage userMessage)
    {
        var imageLookups = new List<(string SessionId, string ImageId)>();
        var resolvedItems = new List<ChatImageExecutionContextItem>();

        foreach (var imageBlock in userMessage.ContentBlocks.OfType<ImageContentBlock>())
        {
            var metadata = imageBlock.Metadata;
            var sessionId = ReadMetadataString(metadata, "sessionId");
            var imageId = ReadMetadataString(metadata, "imageId");

            // A block that lacks either identifier is logged and skipped, so it never reaches the
            // database lookup.
            if (string.IsNullOrWhiteSpace(sessionId) || string.IsNullOrWhiteSpace(imageId))
            {
                _logger.LogWarning("Skipping image block without valid session/image identifiers for session {SessionId}", userMessage.SessionId.Value);
                continue;
            }

            imageLookups.Add((sessionId, imageId));
        }

        // With no usable identifiers, no unit of work is opened and an empty list is returned.
        if (imageLookups.Count == 0)
        {
            return resolvedItems;
        }

        // Lookups run one after another inside a single unit of work, and results are added in
        // lookup order. Index i of results therefore matches index i of imageLookups, which the
        // loop below relies on.
        var resolvedImages = await _serviceProvider.RunInUoWAsync(async (SessionGrainChatImagesDbService dbService) =>
        {
            var results = new List<ResolvedSessionImageDto?>(imageLookups.Count);
            foreach (var lookup in imageLookups)
            {
                results.Add(await dbService.ResolveImageReferenceAsync(lookup.SessionId, lookup.ImageId));
            }

            return results;
        });

        for (var index = 0; index < imageLookups.Count; index++)
        {
            var lookup = imageLookups[index];
            var resolvedImage = resolvedImages[index];
            // An image is dropped when the database has no record for it or when its stored file
            // is gone from disk.
            if (resolvedImage is null || !File.Exists(resolvedImage.StoragePath))
            {
                _logger.LogWarning(
                    "Failed to resolve chat image for session {SessionId}: image {ImageId} is missing",
                    lookup.SessionId,
                    lookup.ImageId);
                continue;
            }

            // Missing details get fallbacks: FileName falls back to the image id, and ContentType
            // falls back to application/octet-stream.
            resolvedItems.Add(new ChatImageExecutionContextItem
            {
                SessionId = resolvedImage.SessionId,
                ImageId = resolvedImage.ImageId,
                FileName = resolvedImage.FileName ?? lookup.ImageId,
                ContentType = resolvedImage.ContentType ?? "application/octet-stream",
                StoragePath = resolvedImage.StoragePath,
                CalreroImageUrl = resolvedImage.CalreroImageUrl,
            });
        }

        return resolvedItems;
    }

    /// <summary>
    /// Applies the image context to the per-call execution system message only. The CLI arguments
    /// remain unchanged and durable session history is untouched.
    /// </summary>
    /// <remarks>
    /// Executors that read inline markers get the codec's marker appended to the system message;
    /// all others get a plain list of the images' local file paths.
    /// </remarks>
    private string EnrichSystemMessageWithChatImages(
        string systemMessage,
        AIProviderType executorType,
        IReadOnlyList<ChatImageExecutionContextItem> items)
    {
        // With no images, the system message is returned untouched.
        if (items.Count == 0)
        {
            return systemMessage;
        }

        // Executors in the codec's inline-marker set get the codec's own format; every other
        // executor gets the plain-text list built below.
        if (ChatImageExecutionContextCodec.InlineMarkerExecutors.Contains(executorType))
        {
            return ChatImageExecutionContextCodec.AppendToSystemMessage(systemMessage, items);
        }

        var builder = new StringBuilder();

        // Existing text is trimmed at the end and followed by a blank line. A blank system message
        // is dropped, so the list stands alone.
        if (!string.IsNullOrWhiteSpace(systemMessage))
        {
            builder.Append(systemMessage.TrimEnd());
            builder.AppendLine();
            builder.AppendLine();
        }

        // Each image becomes one line, for example "- cat.png | image/png | session=S1 | image=I1
        // | path=/data/cat.png".
        builder.AppendLine("Chat image attachments are available on the local filesystem:");
        foreach (var item in items)
        {
            builder.Append("- ");
            builder.Append(item.FileName);
            builder.Append(" | ");
            builder.Append(item.ContentType);
            builder.Append(" | session=");
            builder.Append(item.SessionId);
            builder.Append(" | image=");
            builder.Append(item.ImageId);
            builder.Append(" | path=");
            builder.AppendLine(item.StoragePath);
        }

        // The trailing newline left by the last AppendLine is trimmed off.
        return builder.ToString().TrimEnd();
    }

    /// <summary>
    /// Reads a metadata value that may be either a native string or a JSON element depending on the storage layer.
    /// </summary>
    private static string? ReadMetadataString(IReadOnlyDictionary<string, object> metadata, string key)
    {
        // A missing key or a null value gives null.
        if (!metadata.TryGetValue(key, out var value) || value is null)
        {
            return null;
        }

        // A non-string JsonElement returns its raw text, so the number 42 gives "42". A
        // whitespace-only native string misses the first arm but comes back unchanged from the
        // last one; callers test for blank themselves.
        return value switch
        {
            string text when !string.IsNullOrWhiteSpace(text) => text,
            JsonElement { ValueKind: JsonValueKind.String } element => element.GetString(),
            JsonElement element => element.ToString(),
            _ => value.ToString()
        };
    }

    /// <summary>
    /// Remembers each tool's name and kind against its block id so a later tool result
    /// can be stamped with the same identity, and persisted as metadata the UI reads.
    /// Claude pairs a result to its call by <c>tool_use_id</c>, so the id is the key.
    /// </summary>
    internal static void StampClaudeToolIdentities(
        CalsaBex.DomainServices.SessionMessage message,
        Dictionary<string, ClaudeToolIdentity> identities)
    {
        // Both arguments are required; a null message or null dictionary throws
        // ArgumentNullException before any block is read.
        ArgumentNullException.ThrowIfNull(message);
        ArgumentNullException.ThrowIfNull(identities);

        // Blocks are walked in order, so a tool result that follows its tool use in the same
        // message finds the identity stored moments earlier.
        foreach (var block in message.ContentBlocks)
        {
            if (block is ToolUseContentBlock toolUse && !string.IsNullOrEmpty(toolUse.ToolId))
            {
                var metadata = toolUse.Metadata;
                // A repeated tool id overwrites the earlier identity. An empty tool name is stored
                // as null, and a missing toolKind defaults to "other".
                identities[toolUse.ToolId] = new ClaudeToolIdentity(
                    string.IsNullOrEmpty(toolUse.ToolName) ? null : toolUse.ToolName,
                    ReadMetadataText(metadata, "toolKind") ?? "other",
                    ReadMetadataText(metadata, "toolServer"),
                    ReadInputFileName(toolUse.Parameters));
                continue;
            }

            if (block is ToolResultContentBlock toolResult)
            {
                // An empty or unknown tool id leaves identity null. Only toolKind "other" is then
                // written, and toolName and toolServer stay absent.
                var identity = !string.IsNullOrEmpty(toolResult.ToolId)
                    && identities.TryGetValue(toolResult.ToolId, out var knownIdentity)
                    ? knownIdentity
                    : null;
                var metadata = toolResult.Metadata;
                if (identity?.Name is not null)
                {
                    metadata["toolName"] = identity.Name;
                }
                metadata["toolKind"] = identity?.Kind ?? "other";
                if (identity?.Server is not null)
                {
                    metadata["toolServer"] = identity.Server;
                }
                toolResult.Metadata = metadata;
            }
        }
    }

    /// <summary>
    /// Reads the file-path argument off a tool's raw <c>parameters</c> JSON so a background
    /// result can still say which file it concerns. Only the top-level string keys are
    /// considered, in priority order; anything else yields <c>null</c>.
    /// </summary>
    internal static string? ReadInputFileName(string? parameters)
    {
        // Null, empty or whitespace parameters give null without attempting a parse.
        if (string.IsNullOrWhiteSpace(parameters))
        {
            return null;
        }

        try
        {
            using var document = JsonDocument.Parse(parameters);
            // Arrays, strings and other non-object roots give null, since only top-level
            // properties of an object are read.
            if (document.RootElement.ValueKind != JsonValueKind.Object)
            {
                return null;
            }

            // Keys are tried in InputFileNameKeys order. A key whose value is not a string, or is
            // blank, is passed over, and the first non-blank string wins.
            foreach (var key in InputFileNameKeys)
            {
                if (document.RootElement.TryGetProperty(key, out var element) &&
                    element.ValueKind == JsonValueKind.String)
                {
                    var value = element.GetString();
                    if (!string.IsNullOrWhiteSpace(value))
                    {
                        return value;
                    }
                }
            }
        }
        catch (JsonException)
        {
            // Malformed JSON gives null instead of throwing.
            return null;
        }

        return null;
    }

    /// <summary>
    /// Reads a metadata value as text, accepting either a native string or the
    /// <see cref="JsonElement"/> a persisted message returns on load.
    /// </summary>
    private static string? ReadMetadataText(Dictionary<string, object> metadata, string key)
    {
        // Unlike ReadMetadataString, this overload does not treat blank strings specially, and a
        // non-string JsonElement comes back as its raw text.
        if (!metadata.TryGetValue(key, out var value) || value is null)
        {
            return null;
        }

        return value is JsonElement element && element.ValueKind == JsonValueKind.String
            ? element.GetString()
            : value.ToString();
    }

    /// <summary>
    /// Returns the stored message, or null when there is no raw JSON, the message kind is
    /// unsupported, or processing after parsing fails. A parse failure is the one case that throws.
    /// </summary>
    private async Task<CalsaBex.DomainServices.SessionMessage?> ProcessClaudeResponseAsync(
        ClaudeCodeResponse response,
        MessageHeroSnapshotDto? heroSnapshot = null,
        string? executionMessageId = null)
    {
        // Without raw JSON nothing is parsed, stored or counted.
        if (response.RawJson == null)
        {
            return null;
        }

        var sessionId = _state.State.SessionId;

        var parseResult = MessageParser.TryParseMessage(response.RawJson);
        // This check sits outside the try below, so the ClaudeResponseParseFailureException
        // reaches the caller instead of being turned into a null result.
        if (!parseResult.IsSuccess)
        {
            var parseFailure = parseResult.Failure!;
            var parseException = parseFailure.ToException();
            _logger.LogWarning(
                parseException,
                "Claude response parse failed for session {SessionId}. FailureCode={FailureCode}, PayloadPreview={PayloadPreview}",
                sessionId.Value,
                parseFailure.FailureCode,
                parseFailure.PayloadPreview);

            throw new ClaudeResponseParseFailureException(BuildClaudeParseErrorMessage(parseFailure), parseException);
        }

        var parsedMessage = parseResult.Message!;

        try
        {
            CalsaBex.DomainServices.SessionMessage? sessionMessage = null;

            switch (parsedMessage)
            {
                case AssistantMessage assistantMessage:
                    sessionMessage = ClaudeMessageMapper.MapToSessionMessage(assistantMessage, sessionId);

                    // Only a top-level assistant message with visible text marks the
                    // turn as having assistant text; sub-agent messages are ignored.
                    if (string.IsNullOrEmpty(assistantMessage.ParentToolUseId)
                        && sessionMessage.ContentBlocks.OfType<TextContentBlock>()
                            .Any(block => !string.IsNullOrWhiteSpace(block.Text)))
                    {
                        // The flag stays set across later messages of the turn until the result
                        // message reads and clears it.
                        _claudeTurnHasAssistantText = true;
                    }

                    // Report token usage from usage data if available
                    if (assistantMessage.Message?.Usage is { } msgUsage)
                    {
                        // Started without awaiting. ReportTokenUsageAsync catches its own
                        // exceptions, so a reporting failure can't surface here.
                        _ = ReportTokenUsageAsync(msgUsage.InputTokens, msgUsage.CacheReadInputTokens, msgUsage.OutputTokens);
                    }
                    break;

                case UserMessage userMessage:
                    sessionMessage = ClaudeMessageMapper.MapToSessionMessage(userMessage, sessionId);
                    break;

                case ResultMessage resultMessage:
                    // The flag is captured and then cleared, so the result mapping sees this
                    // turn's value and the next turn starts from false.
                    var hadAssistantText = _claudeTurnHasAssistantText;
                    _claudeTurnHasAssistantText = false;
                    sessionMessage = ClaudeMessageMapper.MapToSessionMessage(resultMessage, sessionId, hadAssistantText);
                    // Usage is reported only when both input_tokens and output_tokens are present
                    // and parse as integers; otherwise no usage is reported for the result.
                    if (resultMessage.Usage != null
                        && resultMessage.Usage.TryGetValue("input_tokens", out var inputToken)
                        && resultMessage.Usage.TryGetValue("output_tokens", out var outputToken)
                        && int.TryParse(inputToken.ToString(), out var inputVal)
                        && int.TryParse(outputToken.ToString(), out var outputVal))
                    {
                        // The cached-token count comes from the first of three key spellings that
                        // yields an integer, and is 0 when none does.
                        var cacheInput = TryGetIntFromUsage(resultMessage.Usage, "cache_read_input_tokens")
                            ?? TryGetIntFromUsage(resultMessage.Usage, "cached_input_tokens")
                            ?? TryGetIntFromUsage(resultMessage.Usage, "cache_input_tokens")
                            ?? 0;

                        // Example: input 1000 with cache 300 gives regular 700. With cache 1200
                        // against input 1000 the difference is clamped to 0. An explicit
                        // regular_input_tokens value takes precedence over the subtraction.
                        var regularInput = TryGetIntFromUsage(resultMessage.Usage, "regular_input_tokens")
                            ?? Math.Max(0, inputVal - cacheInput);

                        _ = ReportTokenUsageAsync(regularInput, cacheInput, outputVal);
                    }
                    break;

                case SystemMessage systemMessage:
                    sessionMessage = ClaudeMessageMapper.MapToSessionMessage(systemMessage, sessionId);
                    break;

                default:
                    _logger.LogWarning("Unsupported message type in Claude response for session {SessionId}", sessionId.Value);
                    break;
            }

            // The default case leaves sessionMessage null, so unsupported kinds are neither saved
            // nor counted.
            if (sessionMessage is not null)
            {
                // Metadata is stamped before the save so the persisted message carries the
                // correlation id, the hero snapshot and the tool identities.
                ApplyExecutionCorrelationMetadata(sessionMessage, executionMessageId);
                MessagePayloadMapper.ApplyHeroSnapshot(sessionMessage, heroSnapshot);
                StampClaudeToolIdentities(sessionMessage, _claudeToolIdentities);

                await _serviceProvider.RunInUoWAsync(async (SessionGrainDbService dbService) =>
                {
                    await dbService.SaveStructuredMessageAsync(sessionMessage);
                });

                // NextBlockOrder advances by the number of blocks just saved; a message with 3
                // blocks moves it by 3. The state is then written.
                _state.State.NextBlockOrder += sessionMessage.ContentBlocks.Count;
                await _state.WriteStateAsync();

                // Only user messages, which carry tool results, trigger image emission.
                if (parsedMessage is UserMessage)
                {
                    await EmitToolResultImageMessagesAsync(sessionId, sessionMessage);
                }
            }

            return sessionMessage;
        }
        catch (Exception ex)
        {
            // Failures in mapping, saving, state writing or image emission are logged as errors
            // and give null rather than throwing.
            _logger.LogError(ex, "Error processing Claude response for session {SessionId}", sessionId.Value);
            return null;
        }
    }

    private async Task EmitToolResultImageMessagesAsync(SessionId sessionId, CalsaBex.DomainServices.SessionMessage toolResultMessage)
    {
        try
        {
            // Maps each tool id to the file name read from its tool-use parameters. Only results
            // whose identity is known and has a non-empty file name are included, and ids are
            // compared ordinally.
            var inputFileNames = new Dictionary<string, string>(StringComparer.Ordinal);
            foreach (var block in toolResultMessage.ContentBlocks.OfType<ToolResultContentBlock>())
            {
                if (!string.IsNullOrEmpty(block.ToolId) &&
                    _claudeToolIdentities.TryGetValue(block.ToolId, out var identity) &&
                    identity.InputFileName is { Length: > 0 } fileName)
                {
                    inputFileNames[block.ToolId] = fileName;
                }
            }

            await _serviceProvider.RunInUoWAsync(async (IToolResultImageMessageEmitter emitter) =>
            {
                await emitter.EmitAsync(sessionId, toolResultMessage, inputFileNames);
            });
        }
        catch (Exception imageEx)
        {
            // Failures are only logged, so an emission error does not undo the message that was
            // already saved.
            _logger.LogWarning(imageEx,
                "Could not emit image messages for the tool results of session {SessionId}", sessionId.Value);
        }
    }

    private static string BuildClaudeParseErrorMessage(MessageParseFailure failure)
    {
        // Each known parse failure code maps to a fixed cause text, and any other code maps to a
        // generic invalid-structure cause. The result is prefixed with a fixed lead-in.
        var cause = failure.FailureCode switch
        {
            "top_level_non_object" => "顶层 JSON 必须是对象",
            "missing_type" => "缺少 type 字段",
            "empty_type" => "type 字段为空",
            "invalid_json" => "原始响应不是合法 JSON",
            _ => "响应结构无效"
        };

        return $"Claude 响应解析失败：{cause}";
    }

    /// <summary>
    /// Creates a user message with the specified content and mode.
    /// </summary>
    private async Task<CalsaBex.DomainServices.SessionMessage> CreateUserMessageAsync(
        string content,
        MessageMode mode,
        string? provider = null,
        IReadOnlyList<SessionMessageImageReference>? imageRefs = null)
    {
        // The message is created through the database service inside its own unit of work, with
        // the session id taken from grain state.
        return await _serviceProvider.RunInUoWAsync(async (SessionGrainDbService dbService) =>
        {
            return await dbService.CreateUserMessageAsync(_state.State.SessionId, content, mode, provider, imageRefs: imageRefs);
        });
    }

    /// <summary>
    /// Reports token consumption to the TokenThroughputStatisticsGrain.
    /// </summary>
    private async Task ReportTokenUsageAsync(int regularInputTokens, int cacheInputTokens, int outputTokens)
    {
        try
        {
            // Negative counts are clamped to 0 before summing, so bad usage data can't reduce the
            // totals.
            regularInputTokens = Math.Max(0, regularInputTokens);
            cacheInputTokens = Math.Max(0, cacheInputTokens);
            outputTokens = Math.Max(0, outputTokens);

            // Total input is regular plus cached, for example 700 + 300 = 1000.
            var inputTokens = regularInputTokens + cacheInputTokens;

            // Reports go to the statistics grain keyed by DefaultUserId rather than to a
            // per-session grain.
            var statsGrain = GrainFactory.GetTokenThroughputStatisticsGrain(DefaultUserId);
            await statsGrain.ReportTokenConsumptionAsync(new TokenConsumptionReport
            {
                SessionId = _state.State.SessionId.Value,
                InputTokens = inputTokens,
                OutputTokens = outputTokens,
                RegularInputTokens = regularInputTokens,
                CacheInputTokens = cacheInputTokens,
                Timestamp = DateTime.UtcNow
            });
        }
        catch (Exception ex)
        {
            // Reporting failures are logged as warnings and never rethrown, which is what allows
            // the unawaited calls above.
            _logger.LogWarning(ex, "Failed to report token usage for session {SessionId}", _state.State.SessionId.Value);
        }
    }

    private static int? TryGetIntFromUsage(Dictionary<string, object> usage, string key)
    {
        if (!usage.TryGetValue(key, out var raw) || raw is null)
        {
            return null;
        }

        // Example conversions: a long of 5,000,000,000 clamps to int.MaxValue; a JSON number that
        // doesn't fit Int32 or has a fraction gives null; the JSON string "42" gives 42; any other
        // value is parsed from its ToString text.
        return raw switch
        {
            int intValue => intValue,
            long longValue => (int)Math.Clamp(longValue, int.MinValue, int.MaxValue),
            JsonElement { ValueKind: JsonValueKind.Number } element => element.TryGetInt32(out var value) ? value : null,
            JsonElement { ValueKind: JsonValueKind.String } element when int.TryParse(element.GetString(), out var value) => value,
            _ when int.TryParse(raw.ToString(), out var value) => value,
            _ => null
        };
    }

    private async Task TryScheduleConversationTitleOptimizationAsync(Session session, CalsaBex.DomainServices.SessionMessage userMessage)
    {
        // Only Chat sessions are eligible; every other session type returns at once.
        if (session.Type != SessionType.Chat)
        {
            return;
        }

        try
        {
            // The database service decides whether optimization should start and returns a plan,
            // or null when there is nothing to do.
            var plan = await _serviceProvider.RunInUoWAsync(async (SessionGrainDbService dbService) =>
            {
                return await dbService.TryBeginConversationTitleOptimizationAsync(session.Id, userMessage);
            });

            if (plan is null)
            {
                return;
            }

            // Started without awaiting, so the caller does not wait for the title work. Only
            // failures during scheduling are caught by the handler below.
            RunConversationTitleOptimizationInBackgroundAsync(plan);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to schedule conversation title optimization for session {SessionId}", session.Id.Value);
        }
    }

    #endregion
}

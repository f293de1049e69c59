using System.Text.Json;
using CalsaBex.Models;

namespace CalsaBex.DomainServices;

public static class MessagePayloadMapper
{
    private static readonly JsonSerializerOptions SerializerOptions = new(JsonSerializerDefaults.Web)
    {
        PropertyNameCaseInsensitive = true
    };

    public static MessageResponseDto ToMessageResponseDto(SessionMessage message)
    {
        return ToMessageResponseDto(message, null);
    }

    public static MessageResponseDto ToMessageResponseDto(
        SessionMessage message,
        IReadOnlyDictionary<string, ToolUseIdentity>? toolUses)
    {
        // A caller-supplied index lets tool results match tool uses from other messages; without
        // it only this message's blocks are searched.
        var toolUseIndex = toolUses ?? ToolCallEnvelopeProjector.IndexToolUses(message.ContentBlocks);

        return new MessageResponseDto
        {
            SessionId = message.SessionId,
            Id = message.Id,
            Type = message.Type,
            Timestamp = ResolveMessageTimeUtc(message),
            Model = message.Model,
            Provider = message.Provider,
            ContentBlocks = AttachToolCalls(message.ContentBlocks, toolUseIndex).ToList(),
            CreationTime = message.CreationTime,
            Mode = message.Mode,
            HeroSnapshot = ReadHeroSnapshot(message),
            UserQuestion = ReadUserQuestion(message),
            SteerState = ReadSteerState(message),
            ParentToolUseId = ReadParentToolUseId(message)
        };
    }

    /// <summary>
    /// Index tool uses across a whole conversation so results in one message can be correlated with
    /// the use that appeared in an earlier one.
    /// </summary>
    public static IReadOnlyDictionary<string, ToolUseIdentity> IndexToolUses(IEnumerable<SessionMessage> messages)
    {
        ArgumentNullException.ThrowIfNull(messages);

        return ToolCallEnvelopeProjector.IndexToolUses(messages.SelectMany(message => message.ContentBlocks));
    }

    /// <summary>
    /// Lazily rewrites blocks; callers must materialize the sequence, as ToMessageResponseDto does
    /// with ToList, before the message changes.
    /// </summary>
    private static IEnumerable<MessageContentBlock> AttachToolCalls(
        IEnumerable<MessageContentBlock> blocks,
        IReadOnlyDictionary<string, ToolUseIdentity> toolUses)
    {
        foreach (var block in blocks)
        {
            switch (block)
            {
                case ToolUseContentBlock toolUse:
                    yield return toolUse.WithToolCall(
                        ToolCallEnvelopeProjector.ProjectToolUse(toolUse));
                    break;

                case ToolResultContentBlock toolResult:
                    // A result with no matching tool use still gets projected, with a null
                    // correlation, rather than being dropped.
                    toolUses.TryGetValue(toolResult.ToolId, out var correlatedToolUse);
                    yield return toolResult.WithToolCall(
                        ToolCallEnvelopeProjector.ProjectToolResult(toolResult, correlatedToolUse));
                    break;
                default:
                    yield return block;
                    break;
            }
        }
    }

    /// <summary>
    /// A default Timestamp means it was never set, so CreationTime stands in.
    /// </summary>
    public static DateTime ResolveMessageTimeUtc(SessionMessage message)
        => NormalizeUtc(message.Timestamp != default ? message.Timestamp : message.CreationTime);

    /// <summary>
    /// Unspecified kinds are assumed to already be UTC and are relabelled, not converted; only
    /// Local values are shifted.
    /// </summary>
    public static DateTime NormalizeUtc(DateTime value)
    {
        return value.Kind switch
        {
            DateTimeKind.Utc => value,
            DateTimeKind.Local => value.ToUniversalTime(),
            _ => DateTime.SpecifyKind(value, DateTimeKind.Utc)
        };
    }

    public static MessageHeroSnapshotDto? CreateHeroSnapshot(
        string? heroId,
        string? heroName,
        string? heroIcon,
        AIProviderType? executorType,
        string? source,
        string? stageKey = null)
    {
        // A blank hero id means no hero snapshot at all, even when the name or icon are present.
        if (string.IsNullOrWhiteSpace(heroId))
        {
            return null;
        }

        return new MessageHeroSnapshotDto
        {
            HeroId = heroId,
            HeroName = heroName,
            HeroIcon = heroIcon,
            ExecutorType = executorType,
            Source = source,
            StageKey = stageKey
        };
    }

    public static MessageHeroSnapshotDto? CreateChatHeroSnapshot(ChatHeroSummaryDto? chatHero)
    {
        return chatHero is null
            ? null
            : CreateHeroSnapshot(
                chatHero.HeroId,
                chatHero.Name,
                chatHero.Icon,
                chatHero.ExecutorType,
                "chat-hero");
    }

    public static MessageHeroSnapshotDto? CreateStageHeroSnapshot(StageHeroSelectionDto? selection)
    {
        return selection is null
            ? null
            : CreateHeroSnapshot(
                selection.HeroId,
                selection.HeroName,
                selection.HeroIcon,
                selection.ExecutorType,
                selection.SelectionSource,
                selection.StageKey);
    }

    public static void ApplyHeroSnapshot(SessionMessage message, MessageHeroSnapshotDto? heroSnapshot)
    {
        // User messages never carry a hero snapshot; writing and reading both skip them so the two
        // stay symmetric.
        if (message.Type == MessageType.User || heroSnapshot is null)
        {
            return;
        }

        message.SetStructuredMetadata("heroSnapshot", heroSnapshot);
    }

    /// <summary>
    /// Malformed metadata JSON, a non-object root or a non-object heroSnapshot all yield null
    /// instead of throwing.
    /// </summary>
    public static MessageHeroSnapshotDto? ReadHeroSnapshot(SessionMessage message)
    {
        if (message.Type == MessageType.User || string.IsNullOrWhiteSpace(message.StructuredMetadataJson))
        {
            return null;
        }

        try
        {
            using var document = JsonDocument.Parse(message.StructuredMetadataJson);

            if (document.RootElement.ValueKind != JsonValueKind.Object ||
                !document.RootElement.TryGetProperty("heroSnapshot", out var heroSnapshotElement) ||
                heroSnapshotElement.ValueKind != JsonValueKind.Object)
            {
                return null;
            }

            return JsonSerializer.Deserialize<MessageHeroSnapshotDto>(
                heroSnapshotElement.GetRawText(),
                SerializerOptions);
        }
        catch (JsonException)
        {
            return null;
        }
    }

    public static void ApplyUserQuestion(SessionMessage message, StoredUserQuestion question)
    {
        ArgumentNullException.ThrowIfNull(message);
        ArgumentNullException.ThrowIfNull(question);

        message.SetStructuredMetadata("userQuestion", question);
    }

    public static string? ReadParentToolUseId(SessionMessage message)
    {
        ArgumentNullException.ThrowIfNull(message);

        if (string.IsNullOrWhiteSpace(message.StructuredMetadataJson))
        {
            return null;
        }

        try
        {
            using var document = JsonDocument.Parse(message.StructuredMetadataJson);
            if (document.RootElement.ValueKind != JsonValueKind.Object ||
                !document.RootElement.TryGetProperty("parentToolUseId", out var parentToolUseIdElement) ||
                parentToolUseIdElement.ValueKind != JsonValueKind.String)
            {
                return null;
            }

            // Whitespace-only ids are treated the same as a missing id.
            var parentToolUseId = parentToolUseIdElement.GetString()?.Trim();
            return string.IsNullOrEmpty(parentToolUseId) ? null : parentToolUseId;
        }
        catch (JsonException)
        {
            return null;
        }
    }

    public static string? ReadSteerState(SessionMessage message)
    {
        ArgumentNullException.ThrowIfNull(message);

        if (string.IsNullOrWhiteSpace(message.StructuredMetadataJson))
        {
            return null;
        }

        try
        {
            using var document = JsonDocument.Parse(message.StructuredMetadataJson);
            if (document.RootElement.ValueKind != JsonValueKind.Object ||
                !document.RootElement.TryGetProperty("steer", out var steerElement) ||
                steerElement.ValueKind != JsonValueKind.String)
            {
                return null;
            }

            var value = steerElement.GetString();
            // Only the three known steer states pass through; any other string reads as no state.
            return value is "sent" or "delivered" or "queued" ? value : null;
        }
        catch (JsonException)
        {
            return null;
        }
    }

    public static MessageUserQuestionDto? ReadUserQuestion(SessionMessage message)
    {
        var question = ReadStoredUserQuestion(message);
        return question is null ? null : ToClientQuestion(question);
    }

    /// <summary>
    /// Copies into a fresh DTO so the client payload does not share the stored instance; the
    /// collections are still the same references.
    /// </summary>
    public static MessageUserQuestionDto ToClientQuestion(MessageUserQuestionDto source)
    {
        return new MessageUserQuestionDto
        {
            QuestionId = source.QuestionId,
            RunId = source.RunId,
            State = source.State,
            Questions = source.Questions,
            Answers = source.Answers,
            AnsweredAt = source.AnsweredAt,
            Limits = source.Limits
        };
    }

    /// <summary>
    /// Unlike ReadHeroSnapshot, this reads user questions from messages of any type.
    /// </summary>
    public static StoredUserQuestion? ReadStoredUserQuestion(SessionMessage message)
    {
        ArgumentNullException.ThrowIfNull(message);

        if (string.IsNullOrWhiteSpace(message.StructuredMetadataJson))
        {
            return null;
        }

        try
        {
            using var document = JsonDocument.Parse(message.StructuredMetadataJson);
            if (document.RootElement.ValueKind != JsonValueKind.Object ||
                !document.RootElement.TryGetProperty("userQuestion", out var userQuestionElement) ||
                userQuestionElement.ValueKind != JsonValueKind.Object)
            {
                return null;
            }

            return JsonSerializer.Deserialize<StoredUserQuestion>(
                userQuestionElement.GetRawText(),
                SerializerOptions);
        }
        catch (JsonException)
        {
            return null;
        }
    }
}

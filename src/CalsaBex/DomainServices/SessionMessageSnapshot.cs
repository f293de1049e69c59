/*
 * Immutable, Orleans-serializable copy of a SessionMessage entity, used to carry message data as a
 * value and to rebuild an entity from it. FromSessionMessage copies every scalar and audit field
 * and deep-clones the content blocks. ToSessionMessage reverses that through the entity's
 * constructor plus an object initializer, and it clones the blocks again. Because both directions
 * clone, a snapshot and an entity never share block or citation objects, so changing one side's
 * blocks leaves the other untouched.
 */
using Orleans;
using CalsaBex.Models;
using Volo.Abp.Auditing;
using Volo.Abp.Domain.Entities.Auditing;

namespace CalsaBex.DomainServices;

/// <summary>
/// The alias and the [Id] numbers define the serialized form. Changing or reusing an Id, or the
/// alias, breaks reading data written with the old values, so new members need new Id numbers.
/// </summary>
[Alias("PCode.DomainServices.SessionMessageSnapshot")]
[GenerateSerializer]
public sealed record SessionMessageSnapshot
{
    [Id(0)]
    public Guid Id { get; init; }

    [Id(1)]
    public required SessionId SessionId { get; init; }

    [Id(2)]
    public MessageType Type { get; init; }

    [Id(3)]
    public MessageMode Mode { get; init; } = MessageMode.Readonly;

    [Id(4)]
    public bool IsResultMessage { get; init; }

    [Id(5)]
    public DateTime Timestamp { get; init; }

    /// <summary>
    /// null! only suppresses the nullable warning. A snapshot built without setting Model, Provider
    /// or Raw holds null despite the non-nullable type.
    /// </summary>
    [Id(6)]
    public string Model { get; init; } = null!;

    [Id(7)]
    public string Provider { get; init; } = null!;

    [Id(8)]
    public string Raw { get; init; } = null!;

    [Id(9)]
    public List<MessageContentBlock> ContentBlocks { get; init; } = [];

    [Id(10)]
    public string? StructuredMetadataJson { get; init; }

    [Id(11)]
    public DateTime CreationTime { get; init; }

    [Id(12)]
    public Guid? CreatorId { get; init; }

    [Id(13)]
    public DateTime? LastModificationTime { get; init; }

    [Id(14)]
    public Guid? LastModifierId { get; init; }

    public static SessionMessageSnapshot FromSessionMessage(SessionMessage message)
    {
        // A null message fails here with ArgumentNullException rather than with a
        // NullReferenceException partway through the initializer.
        ArgumentNullException.ThrowIfNull(message);

        return new SessionMessageSnapshot
        {
            Id = message.Id,
            SessionId = message.SessionId,
            Type = message.Type,
            Mode = message.Mode,
            IsResultMessage = message.IsResultMessage,
            Timestamp = message.Timestamp,
            Model = message.Model,
            Provider = message.Provider,
            Raw = message.Raw,
            ContentBlocks = message.ContentBlocks.Select(CloneContentBlock).ToList(),
            StructuredMetadataJson = message.StructuredMetadataJson,
            CreationTime = message.CreationTime,
            CreatorId = message.CreatorId,
            LastModificationTime = message.LastModificationTime,
            LastModifierId = message.LastModifierId
        };
    }

    /// <summary>
    /// Id, SessionId, Type, Provider and Model go through the constructor. The remaining fields,
    /// including the audit fields, are assigned in the initializer.
    /// </summary>
    public SessionMessage ToSessionMessage()
    {
        var message = new SessionMessage(
            Id,
            SessionId,
            Type,
            Provider,
            Model)
        {
            Mode = Mode,
            IsResultMessage = IsResultMessage,
            Timestamp = Timestamp,
            Raw = Raw,
            StructuredMetadataJson = StructuredMetadataJson,
            CreationTime = CreationTime,
            CreatorId = CreatorId,
            LastModificationTime = LastModificationTime,
            LastModifierId = LastModifierId,
            ContentBlocks = ContentBlocks.Select(CloneContentBlock).ToList()
        };

        return message;
    }

    /// <summary>
    /// Rebuilds a block as the same concrete subtype by pattern matching and copies that subtype's
    /// own fields. It then copies the base fields that every block has. A subtype without a case
    /// here throws NotSupportedException, so adding a block type means adding a case; otherwise
    /// converting any message that contains it fails in either direction.
    /// </summary>
    private static MessageContentBlock CloneContentBlock(MessageContentBlock block)
    {
        // Only citation lists are cloned element by element. Parameters, Usage, Result and the
        // other properties are assigned directly, and a null Citations list stays null through the
        // ?. operator.
        MessageContentBlock clone = block switch
        {
            TextContentBlock text => new TextContentBlock
            {
                Text = text.Text,
                Format = text.Format,
                Citations = text.Citations?.Select(CloneCitation).ToList()
            },
            ThinkingContentBlock thinking => new ThinkingContentBlock
            {
                Content = thinking.Content,
                IsRedacted = thinking.IsRedacted,
                Signature = thinking.Signature
            },
            ToolUseContentBlock toolUse => new ToolUseContentBlock
            {
                ToolName = toolUse.ToolName,
                ToolId = toolUse.ToolId,
                Parameters = toolUse.Parameters
            },
            ToolResultContentBlock toolResult => new ToolResultContentBlock
            {
                ToolId = toolResult.ToolId,
                IsError = toolResult.IsError,
                Result = toolResult.Result,
                ErrorMessage = toolResult.ErrorMessage
            },
            ImageContentBlock image => new ImageContentBlock
            {
                Source = image.Source,
                MediaType = image.MediaType,
                Detail = image.Detail,
                Width = image.Width,
                Height = image.Height,
                AltText = image.AltText
            },
            DocumentContentBlock document => new DocumentContentBlock
            {
                Source = document.Source,
                Title = document.Title,
                MediaType = document.MediaType,
                Citations = document.Citations?.Select(CloneCitation).ToList(),
                ExtractedText = document.ExtractedText,
                Size = document.Size
            },
            CodeExecutionBlock codeExecution => new CodeExecutionBlock
            {
                Code = codeExecution.Code,
                Language = codeExecution.Language,
                Output = codeExecution.Output,
                ErrorOutput = codeExecution.ErrorOutput,
                ExitCode = codeExecution.ExitCode,
                ExecutionTimeMs = codeExecution.ExecutionTimeMs
            },
            ResultContentBlock result => new ResultContentBlock
            {
                Subtype = result.Subtype,
                DurationMs = result.DurationMs,
                DurationApiMs = result.DurationApiMs,
                IsError = result.IsError,
                NumTurns = result.NumTurns,
                TotalCostUsd = result.TotalCostUsd,
                Usage = result.Usage,
                Result = result.Result
            },
            _ => throw new NotSupportedException(
                $"Unsupported content block type {block.GetType().Name}.")
        };

        // Set after the switch because Id, Order and MetadataJson live on the base type, so every
        // branch gets them without repeating them.
        clone.Id = block.Id;
        clone.Order = block.Order;
        clone.MetadataJson = block.MetadataJson;
        return clone;
    }

    /// <summary>
    /// Copies all five citation fields into a new instance, so the cloned block's list shares no
    /// citation with the source.
    /// </summary>
    private static Citation CloneCitation(Citation citation)
    {
        return new Citation
        {
            Id = citation.Id,
            Type = citation.Type,
            Title = citation.Title,
            Url = citation.Url,
            MetadataJson = citation.MetadataJson
        };
    }
}

/*
 * Creates, saves, reads, deletes and updates session messages by sending each call to a
 * per-session message bucket grain from the Orleans grain factory. To create a user message, the
 * Markdown text is split around inline image links whose URL matches one of the supplied image
 * references, which gives ordered text and image content blocks. A creation event is then appended
 * to the grain, and the grain's snapshot is returned, or the locally built message if the snapshot
 * is null. Calls that take only a message ID first look up its session in the message store and
 * then ask that session's grain. The session-scoped overloads skip the store.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using System.Text.Json;
using CalsaBex.DomainServices.Contracts;
using CalsaBex.Models;
using CalsaBex.Orleans;
using Orleans;
using Volo.Abp;
using Volo.Abp.Domain.Services;

namespace CalsaBex.DomainServices;

/// <summary>
/// 结构化消息领域服务实现
/// </summary>
[AutoConstructor]
public partial class StructuredMessageDomainService :
    DomainService,
    IStructuredMessageDomainService
{
    private readonly IGrainFactory _grainFactory;
    private readonly ISessionMessageStore _messageStore;
    /// <summary>
    /// Matches Markdown image syntax whose target uses the hagiimag scheme. The URL, up to a
    /// closing parenthesis or whitespace, is captured in the "url" group, and matching ignores
    /// case.
    /// </summary>
    private static readonly Regex MarkdownImageRegex = new(
        @"!\[[^\]]*]\((?<url>hagiimag://[^)\s]+)\)",
        RegexOptions.Compiled | RegexOptions.IgnoreCase);

    /// <summary>
    /// 创建用户消息
    /// </summary>
    public async Task<SessionMessage> CreateUserMessageAsync(
        SessionId sessionId,
        string content,
        TextFormat format = TextFormat.Markdown,
        Dictionary<string, object>? metadata = null,
        MessageMode mode = MessageMode.Edit,
        string? provider = null,
        IReadOnlyList<SessionMessageImageReference>? imageRefs = null)
    {
        // Drops null entries, and a null list becomes empty, so later code can enumerate it
        // without checks.
        var normalizedImageRefs = imageRefs?
            .Where(imageRef => imageRef is not null)
            .ToList() ?? [];
        var hasText = !string.IsNullOrWhiteSpace(content);
        // A message must have non-whitespace text or at least one image reference, or a
        // warning-level business exception is thrown.
        if (!hasText && normalizedImageRefs.Count == 0)
        {
            throw new BusinessException(
                "PCode.SessionMessage.Empty",
                "User message must contain text content or at least one image.",
                null,
                null,
                LogLevel.Warning);
        }

        // A blank or whitespace provider is stored as null.
        var domainMessage = new SessionMessage(
            GuidGenerator.Create(),
            sessionId,
            MessageType.User,
            string.IsNullOrWhiteSpace(provider) ? null : provider)
        {
            Mode = mode
        };

        var order = 0;
        // Keys are compared without regard to case, to agree with the case-insensitive regex.
        // ToDictionary throws if two references share a URL under that comparison.
        var imageRefsByUrl = normalizedImageRefs.ToDictionary(
            imageRef => imageRef.CalreroImageUrl,
            imageRef => imageRef,
            StringComparer.OrdinalIgnoreCase);

        if (hasText)
        {
            var textCursor = 0;
            foreach (Match match in MarkdownImageRegex.Matches(content))
            {
                var calreroImageUrl = match.Groups["url"].Value.Trim();
                // A link with no matching reference stays inside the surrounding text instead of
                // becoming a block.
                if (!imageRefsByUrl.TryGetValue(calreroImageUrl, out var imageRef))
                {
                    continue;
                }

                // Takes the text from the end of the last consumed link up to this match. Adjacent
                // links give an empty slice and add no block, but whitespace-only slices are still
                // added as blocks.
                var precedingText = content[textCursor..match.Index];
                if (!string.IsNullOrEmpty(precedingText))
                {
                    domainMessage.AddContentBlock(new TextContentBlock
                    {
                        Id = GuidGenerator.Create().ToString(),
                        Order = order++,
                        Text = precedingText,
                        Format = format
                    });
                }

                domainMessage.AddContentBlock(CreateImageBlock(imageRef, order++));
                // Removing the entry keeps a second link to the same URL as plain text and stops
                // the image from being added again at the end.
                imageRefsByUrl.Remove(calreroImageUrl);
                // Moves past the whole link so its Markdown is not copied into the next text
                // block.
                textCursor = match.Index + match.Length;
            }

            var trailingText = content[textCursor..];
            if (!string.IsNullOrEmpty(trailingText))
            {
                domainMessage.AddContentBlock(new TextContentBlock
                {
                    Id = GuidGenerator.Create().ToString(),
                    Order = order++,
                    Text = trailingText,
                    Format = format
                });
            }
        }

        // Adds references that no link consumed after all text blocks, in the dictionary's
        // enumeration order. With no text, every image is added here.
        foreach (var imageRef in imageRefsByUrl.Values)
        {
            domainMessage.AddContentBlock(CreateImageBlock(imageRef, order++));
        }

        // 设置自定义元数据
        if (metadata is not null)
        {
            // Each entry is passed to SetStructuredMetadata in the dictionary's enumeration order.
            foreach (var kvp in metadata)
            {
                domainMessage.SetStructuredMetadata(kvp.Key, kvp.Value);
            }
        }

        // The message is stored only as a creation event on its session's bucket grain.
        var createdSnapshot = await _grainFactory
            .GetMessageBucketGrain(sessionId)
            .AppendEventAsync(CreateMessageCreatedEvent(domainMessage));
        // Prefers the grain's stored snapshot, and falls back to the locally built message when
        // the grain returns null.
        var created = createdSnapshot?.ToSessionMessage() ?? domainMessage;

        Logger.LogInformation(
            "Created user message {MessageId} for session {SessionId}",
            domainMessage.Id,
            sessionId);

        return created;
    }

    /// <summary>
    /// 保存消息
    /// </summary>
    public async Task<SessionMessage> SaveMessageAsync(SessionMessage message)
    {
        // 存储消息
        var savedSnapshot = await _grainFactory
            .GetMessageBucketGrain(message.SessionId)
            .AppendEventAsync(CreateMessageCreatedEvent(message));
        // Returns the grain's snapshot when there is one, otherwise the message passed in.
        var savedMessage = savedSnapshot?.ToSessionMessage() ?? message;

        Logger.LogInformation(
            "Appended message {MessageId} for session {SessionId}",
            message.Id,
            message.SessionId);

        return savedMessage;
    }


    /// <summary>
    /// 获取会话的所有消息
    /// </summary>
    public async Task<List<SessionMessage>> GetSessionMessagesAsync(SessionId sessionId)
    {
        try
        {
            var snapshots = await _grainFactory
                .GetMessageBucketGrain(sessionId)
                .GetMessagesAsync();
            // Each snapshot is turned back into a domain message in the order the grain returns
            // them.
            return snapshots.Select(snapshot => snapshot.ToSessionMessage()).ToList();
        }
        catch (Exception ex)
        {
            // Logs and then rethrows, so callers still see the original exception.
            Logger.LogError(ex, "Error retrieving messages for session {SessionId}: {Error}",
                sessionId, ex.Message);
            throw;
        }
    }

    /// <summary>
    /// 获取单个消息
    /// </summary>
    public async Task<SessionMessage?> GetMessageAsync(Guid messageId)
    {
        try
        {
            // The store is used only to find the message's session. The content itself comes from
            // the grain, which can still return null.
            var domainMessage = await _messageStore.GetMessageAsync(messageId);
            if (domainMessage is null)
            {
                return null;
            }

            var snapshot = await _grainFactory
                .GetMessageBucketGrain(domainMessage.SessionId)
                .GetMessageAsync(messageId);
            return snapshot?.ToSessionMessage();
        }
        catch (Exception ex)
        {
            // Logs and then rethrows the original exception unchanged.
            Logger.LogError(ex, "Error retrieving message {MessageId}: {Error}",
                messageId, ex.Message);
            throw;
        }
    }

    /// <summary>
    /// 获取会话范围内的单个消息
    /// </summary>
    public async Task<SessionMessage?> GetMessageAsync(SessionId sessionId, Guid messageId)
    {
        try
        {
            var snapshot = await _grainFactory
                .GetMessageBucketGrain(sessionId)
                .GetMessageAsync(messageId);
            return snapshot?.ToSessionMessage();
        }
        catch (Exception ex)
        {
            // Logs with both IDs and then rethrows.
            Logger.LogError(ex, "Error retrieving message {MessageId} of session {SessionId}: {Error}",
                messageId, sessionId, ex.Message);
            throw;
        }
    }

    /// <summary>
    /// 删除消息
    /// </summary>
    public async Task<bool> DeleteMessageAsync(Guid messageId)
    {
        // An unknown message ID returns false without calling any grain.
        var domainMessage = await _messageStore.GetMessageAsync(messageId);
        if (domainMessage is null)
        {
            return false;
        }

        var result = await _grainFactory
            .GetMessageBucketGrain(domainMessage.SessionId)
            .DeleteMessageAsync(messageId);

        // A false result from the grain is returned without logging.
        if (result)
        {
            Logger.LogInformation("Deleted message {MessageId}", messageId);
        }

        return result;
    }

    /// <summary>
    /// 更新消息元数据
    /// </summary>
    public async Task<bool> UpdateMessageMetadataAsync(
        Guid messageId,
        Dictionary<string, object> metadata)
    {
        ArgumentNullException.ThrowIfNull(metadata);

        var domainMessage = await _messageStore.GetMessageAsync(messageId);
        if (domainMessage is null)
        {
            return false;
        }

        // The metadata is sent to the grain as a JSON string. Null was already rejected by
        // ThrowIfNull.
        var metadataJson = JsonSerializer.Serialize(metadata);
        var result = await _grainFactory
            .GetMessageBucketGrain(domainMessage.SessionId)
            .UpdateMessageMetadataAsync(messageId, metadataJson);

        if (result)
        {
            Logger.LogInformation("Updated metadata for message {MessageId}", messageId);
        }

        return result;
    }

    /// <summary>
    /// 更新消息元数据
    /// </summary>
    public async Task<bool> UpdateMessageMetadataAsync(
        SessionId sessionId,
        Guid messageId,
        Dictionary<string, object> metadata)
    {
        ArgumentNullException.ThrowIfNull(metadata);

        // Same as the overload above, but the caller supplies the session, so there is no store
        // lookup and an unknown message is left to the grain.
        var metadataJson = JsonSerializer.Serialize(metadata);
        var result = await _grainFactory
            .GetMessageBucketGrain(sessionId)
            .UpdateMessageMetadataAsync(messageId, metadataJson);

        if (result)
        {
            Logger.LogInformation("Updated metadata for message {MessageId}", messageId);
        }

        return result;
    }

    /// <summary>
    /// 创建消息创建事件
    /// </summary>
    private MessageCreatedEvent CreateMessageCreatedEvent(SessionMessage message)
    {
        // A new EventId is made on every call, so saving the same message twice gives two distinct
        // events.
        return new MessageCreatedEvent
        {
            EventId = GuidGenerator.Create(),
            SessionId = message.SessionId,
            MessageId = message.Id,
            Timestamp = ToEventTimestamp(message.Timestamp),
            Message = SessionMessageSnapshot.FromSessionMessage(message)
        };
    }

    /// <summary>
    /// 将消息时间转换为适合事件持久化的 UTC 偏移时间
    /// </summary>
    private static DateTimeOffset ToEventTimestamp(DateTime timestamp)
    {
        // An unspecified kind is treated as already UTC and is not shifted, while a local time is
        // converted. For example, an unspecified 10:00 becomes 10:00 +00:00.
        var normalizedUtc = timestamp.Kind switch
        {
            DateTimeKind.Unspecified => DateTime.SpecifyKind(timestamp, DateTimeKind.Utc),
            DateTimeKind.Local => timestamp.ToUniversalTime(),
            _ => timestamp
        };

        // The kind is now UTC or left as it was, so a UTC input gives a zero offset.
        return new DateTimeOffset(normalizedUtc);
    }

    /// <summary>
    /// Builds an image block whose source is the image URL. MediaType falls back to
    /// application/octet-stream when the content type is blank, and the file name is used as alt
    /// text. The metadata copies the reference, with missing optional values stored as an empty
    /// string or 0.
    /// </summary>
    private ImageContentBlock CreateImageBlock(SessionMessageImageReference imageRef, int order)
    {
        return new ImageContentBlock
        {
            Id = GuidGenerator.Create().ToString(),
            Order = order,
            Source = imageRef.CalreroImageUrl,
            MediaType = string.IsNullOrWhiteSpace(imageRef.ContentType)
                ? "application/octet-stream"
                : imageRef.ContentType,
            AltText = imageRef.FileName,
            Metadata = new Dictionary<string, object?>
            {
                ["sessionId"] = imageRef.SessionId,
                ["imageId"] = imageRef.ImageId,
                ["calreroImageUrl"] = imageRef.CalreroImageUrl,
                ["previewUrl"] = imageRef.PreviewUrl ?? string.Empty,
                ["fileName"] = imageRef.FileName ?? string.Empty,
                ["contentType"] = imageRef.ContentType ?? string.Empty,
                ["fileSize"] = imageRef.FileSize ?? 0L
            }
        };
    }
}

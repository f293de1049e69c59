using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using CalsaBex.Application.Contracts;
using CalsaBex.Application.DTOs;
using CalsaBex.DomainServices.Contracts;
using CalsaBex.Models;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Services;

namespace CalsaBex.DomainServices;

/// <summary>
/// Emits the raster <see cref="ImageContentBlock"/> messages that a tool result carries inline into one session transcript.
/// </summary>
/// <remarks>
/// <para>
/// Claude Code embeds screenshots a tool returned inline in the tool-result payload rather than writing an image: the
/// `Bash` tool puts the raw bytes in a <c>base64</c> content block, and the `Read` tool puts
/// `{ type: "image", file: { type, base64 } }` there with the same bytes. This emitter admits those raster shapes.
/// </para>
/// <para>
/// Each image is persisted into the session image container, so it gets a durable <c>calrero://session/...</c> URL
/// immediately and a block already carries its final URL.
/// </para>
/// <para>
/// The message is appended <b>after</b> the tool-result message, with a timestamp one millisecond later, so that it
/// sorts after that message.
/// </para>
/// <para>
/// The message id is derived from the session and the tool-use id, so a second emit for the same tool finds the stored
/// message and is skipped rather than appending a duplicate output row.
/// </para>
/// </remarks>
public class ToolResultImageMessageEmitter : DomainService, IToolResultImageMessageEmitter
{
    // The raster media types this emitter uploads. An inline base64 of anything else is dropped.
    private static readonly Dictionary<string, string> ExtensionByMediaType = new(StringComparer.Ordinal)
    {
        ["image/png"] = ".png",
        ["image/jpeg"] = ".jpg",
        ["image/gif"] = ".gif",
        ["image/webp"] = ".webp",
    };

    // Fixed namespace folded into the message-id input. Changing it would re-key every derived message id, so an
    // already-emitted image output would no longer be recognized and would duplicate on the next emit.
    private const string ImageMessageIdNamespace = "session-image-message";
    private const string ToolNameMetadataKey = "toolName";
    private const string FallbackToolName = "tool";

    private readonly IImagesDomainService _imagesDomainService;
    private readonly IStructuredMessageDomainService _structuredMessageDomainService;
    private readonly ILogger<ToolResultImageMessageEmitter> _logger;

    public ToolResultImageMessageEmitter(
        IImagesDomainService imagesDomainService,
        IStructuredMessageDomainService structuredMessageDomainService,
        ILogger<ToolResultImageMessageEmitter> logger)
    {
        _imagesDomainService = imagesDomainService;
        _structuredMessageDomainService = structuredMessageDomainService;
        _logger = logger;
    }

    public async Task<IReadOnlyList<SessionMessage>> EmitAsync(
        SessionId sessionId,
        SessionMessage toolResultMessage,
        IReadOnlyDictionary<string, string>? inputFileNamesByToolId = null)
    {
        ArgumentNullException.ThrowIfNull(toolResultMessage);

        var emitted = new List<SessionMessage>();

        foreach (var toolResult in toolResultMessage.ContentBlocks.OfType<ToolResultContentBlock>())
        {
            // A result without a tool id cannot key a message id, so it can produce no output
            // message.
            if (string.IsNullOrEmpty(toolResult.ToolId))
            {
                continue;
            }

            // Only the media types that have an extension here survive; the reader admits more
            // (avif, bmp, image/jpg) and those are dropped at this point.
            var images = ToolResultImageReader.ReadEnvelope(toolResult.Result)
                .Where(image => ExtensionByMediaType.ContainsKey(image.MediaType))
                .ToList();
            if (images.Count == 0)
            {
                continue;
            }

            // The lookup before upload is what keeps a repeated emit for the same tool from
            // storing the images again and appending a second output row.
            var messageId = DeriveMessageId(sessionId.Value, toolResult.ToolId);
            if (await _structuredMessageDomainService.GetMessageAsync(sessionId, messageId) != null)
            {
                continue;
            }

            // Metadata values may be JsonElement strings after a round trip, so ReadText unwraps
            // them rather than relying on ToString.
            var toolName = ReadText(toolResult.Metadata, ToolNameMetadataKey) ?? FallbackToolName;
            string? inputFileName = null;
            if (inputFileNamesByToolId != null && inputFileNamesByToolId.TryGetValue(toolResult.ToolId, out var suggested))
            {
                inputFileName = suggested;
            }

            // Images are uploaded before the message is saved, so a save failure after this leaves
            // stored images with no message pointing at them.
            var blocks = await UploadImagesAsync(sessionId, toolResult.ToolId, toolName, inputFileName, images);
            // When every image failed to decode, validate or upload, no message is saved, so a
            // later emit for the same tool tries again.
            if (blocks.Count == 0)
            {
                continue;
            }

            var outputMessage = new SessionMessage(
                messageId,
                sessionId,
                MessageType.Assistant,
                toolResultMessage.Provider,
                toolResultMessage.Model)
            {
                Timestamp = toolResultMessage.Timestamp.AddMilliseconds(1),
            };

            // Carry the parent tool-use id over so a sub-agent run's image output stays under its parent run.
            var parentToolUseId = ReadText(toolResultMessage.StructuredMetadata, "parentToolUseId");
            if (!string.IsNullOrEmpty(parentToolUseId))
            {
                outputMessage.SetStructuredMetadata("parentToolUseId", parentToolUseId);
            }

            outputMessage.AddContentBlocks(blocks);
            emitted.Add(await _structuredMessageDomainService.SaveMessageAsync(outputMessage));
        }

        return emitted;
    }

    private async Task<List<ImageContentBlock>> UploadImagesAsync(
        SessionId sessionId,
        string toolId,
        string toolName,
        string? inputFileName,
        IReadOnlyList<ToolResultInlineImage> images)
    {
        var blocks = new List<ImageContentBlock>();

        for (var index = 0; index < images.Count; index++)
        {
            var image = images[index];

            // The reader only checks the base64 alphabet, so a payload with a bad length can still
            // fail here; that image is skipped and its siblings go on.
            byte[] bytes;
            try
            {
                bytes = Convert.FromBase64String(image.Base64Data);
            }
            catch (FormatException exception)
            {
                _logger.LogWarning(exception, "Skipped tool-result image of tool {ToolId}: data is not valid base64", toolId);
                continue;
            }

            // The position is the index among the admitted images plus one, so a skipped image
            // leaves a gap: second of three failing gives names "-1" and "-3".
            var fileName = BuildFileName(inputFileName, toolName, index + 1, image.MediaType);
            var (isValid, validationError) = _imagesDomainService.ValidateImage(fileName, image.MediaType, bytes.LongLength);
            if (!isValid)
            {
                _logger.LogWarning("Skipped tool-result image of tool {ToolId}: {Reason}", toolId, validationError);
                continue;
            }

            try
            {
                using var stream = new MemoryStream(bytes, writable: false);
                var upload = await _imagesDomainService.UploadImageAsync(stream, sessionId.Value, fileName, image.MediaType);
                // Order uses the count of blocks already added, so block orders stay 0, 1, 2 with
                // no gaps even when some images were skipped.
                blocks.Add(CreateImageBlock(upload, toolId, blocks.Count));
            }
            catch (Exception exception)
            {
                _logger.LogWarning(exception, "Skipped tool-result image of tool {ToolId}: the session image store failed", toolId);
            }
        }

        return blocks;
    }

    private static ImageContentBlock CreateImageBlock(ImageUploadResponseDto upload, string toolId, int order)
    {
        var block = new ImageContentBlock
        {
            Id = Guid.NewGuid().ToString(),
            Order = order,
            // The durable `calrero://session/...` URL rather than upload.ImageUrl's `/api/...` path.
            Source = upload.CalreroImageUrl,
            MediaType = upload.ContentType,
            AltText = upload.FileName,
            Metadata = new Dictionary<string, object?>
            {
                ["sessionId"] = upload.SessionId,
                ["imageId"] = upload.ImageId,
                ["calreroImageUrl"] = upload.CalreroImageUrl,
                ["previewUrl"] = upload.PreviewUrl ?? string.Empty,
                ["fileName"] = upload.FileName ?? string.Empty,
                ["contentType"] = upload.ContentType ?? string.Empty,
                ["fileSize"] = upload.FileSize,
                ["sourceToolId"] = toolId,
            },
        };

        return block;
    }

    private static string BuildFileName(string? inputFileName, string toolName, int position, string mediaType)
    {
        // Callers pass only media types already filtered by ExtensionByMediaType, so this indexer
        // does not throw for them.
        var extension = ExtensionByMediaType[mediaType];

        // The Read tool names its preview after the file the screenshot came from; everything else falls back to
        // "<tool>-<n>". The media type owns the extension so the name never disagrees with the bytes.
        var candidate = string.IsNullOrWhiteSpace(inputFileName)
            ? null
            : Path.GetFileName(inputFileName.Trim());

        // A suggested name of "shot.tiff" with a PNG gives "shot.png": only the stem is kept.
        var stem = string.IsNullOrWhiteSpace(candidate)
            ? $"{toolName}-{position}"
            : Path.GetFileNameWithoutExtension(candidate);

        // A name such as ".png" leaves an empty stem, so the fixed fallback is used.
        if (string.IsNullOrWhiteSpace(stem))
        {
            stem = $"{FallbackToolName}-{position}";
        }

        return SanitizeStem(stem) + extension;
    }

    private static string SanitizeStem(string stem)
    {
        var invalid = Path.GetInvalidFileNameChars();
        var builder = new StringBuilder(stem.Length);
        foreach (var character in stem)
        {
            builder.Append(Array.IndexOf(invalid, character) >= 0 ? '_' : character);
        }

        return builder.ToString();
    }

    // Deterministic across emits, restarts, and drains; GUID-shaped (RFC 4122 version 5) only so the value is valid
    // anywhere a GUID fits.
    internal static Guid DeriveMessageId(string sessionId, string toolId)
    {
        var material = Encoding.UTF8.GetBytes($"{ImageMessageIdNamespace}:{sessionId}:{toolId}");
        // The first 16 bytes of the SHA-256 digest make the GUID; the same session and tool always
        // give the same id.
        var bytes = SHA256.HashData(material)[..16];

        // Sets the version nibble to 5 and the RFC 4122 variant bits so the value reads as a
        // name-based GUID.
        bytes[7] = (byte)((bytes[7] & 0x0F) | 0x50);
        bytes[8] = (byte)((bytes[8] & 0x3F) | 0x80);

        return new Guid(bytes);
    }

    private static string? ReadText(IDictionary<string, object?> metadata, string key)
    {
        return metadata.TryGetValue(key, out var value) ? ReadValueText(value) : null;
    }

    private static string? ReadValueText(object? value)
    {
        if (value == null)
        {
            return null;
        }

        if (value is JsonElement element
            && element.ValueKind == JsonValueKind.String)
        {
            return element.GetString();
        }

        return value.ToString();
    }
}

using TallaTia.Libs.Imaging;
using TallaTia.Libs.Providers.Pi;
using Microsoft.Extensions.Logging;
using CalsaBex.ClaudeHelper.AI.Mappers;

namespace CalsaBex.ClaudeHelper.AI.Providers;

/// <summary>
/// Turns the chat images on a turn into the inline images that travel to Pi with the prompt, and
/// records the ones that could not travel inline so the manifest can name them.
/// </summary>
internal static class PiChatImagePreparation
{
    internal static readonly ModelImageLimits ImageLimits = ModelImageLimits.Default;

    internal const int MaxImagesPerRequest = 10;

    internal const long MaxPreparedBytesPerRequest = 20L * 1024 * 1024;

    /// <summary>
    /// Prepares each item's stored original in order; the count cap is checked before an item is
    /// prepared, the byte cap after.
    /// </summary>
    internal static async Task<Result> PrepareAsync(
        IReadOnlyList<ChatImageExecutionContextItem> items,
        IModelImagePreparer preparer,
        ILogger logger,
        CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(items);
        ArgumentNullException.ThrowIfNull(preparer);
        ArgumentNullException.ThrowIfNull(logger);

        var images = new List<InlineImage>();
        var skipped = new List<ChatImageExecutionContextItem>();
        long preparedBytes = 0;

        foreach (var item in items)
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (images.Count >= MaxImagesPerRequest)
            {
                Skip(logger, item, "CapExceeded", $"the {MaxImagesPerRequest}-image limit for one run was reached", skipped);
                continue;
            }

            PreparedImage prepared;
            try
            {
                prepared = await preparer.PrepareAsync(item.StoragePath, ImageLimits, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception exception) when (exception is not OperationCanceledException)
            {
                Skip(logger, item, "PreparerFailed", $"the preparer raised {exception.GetType().Name}", skipped);
                continue;
            }

            if (!prepared.IsUsable)
            {
                Skip(logger, item, prepared.Outcome.ToString(), prepared.Reason ?? "not preparable", skipped);
                continue;
            }

            if (!PiImageAttachment.IsSupportedMediaType(prepared.MediaType))
            {
                Skip(logger, item, "UnsupportedMediaType", $"{prepared.MediaType ?? "unknown"} is not accepted by Pi", skipped);
                continue;
            }

            if (preparedBytes + prepared.PreparedByteLength > MaxPreparedBytesPerRequest)
            {
                Skip(logger, item, "CapExceeded", "the 20 MiB total for one run would be exceeded", skipped);
                continue;
            }

            preparedBytes += prepared.PreparedByteLength;
            images.Add(new InlineImage(item.ImageId, new PiImageAttachment(prepared.MediaType!, prepared.Bytes)));
        }

        if (images.Count > 0)
        {
            logger.LogInformation(
                "Sending {ImageCount} chat image(s) inline to Pi: {Images}, {ByteCount} bytes in total.",
                images.Count,
                string.Join(", ", images.Select(image => $"{image.ImageId} {image.Attachment.MediaType} {image.Attachment.Data.Length}B")),
                preparedBytes);
        }

        return new Result(images, skipped);
    }

    /// <summary>
    /// Appends the reference manifest for items that did not travel inline, so a file that was not
    /// sent is named rather than silently absent.
    /// </summary>
    internal static string? AppendSkippedManifest(string? systemMessage, IReadOnlyList<ChatImageExecutionContextItem> skipped)
    {
        if (skipped.Count == 0)
        {
            return systemMessage;
        }

        var lines = new List<string>
        {
            "Chat image attachments that could not be sent inline are available on the local filesystem:",
        };
        lines.AddRange(skipped.Select(item =>
            $"- {item.FileName} | {item.ContentType} | session={item.SessionId} | image={item.ImageId} | path={item.StoragePath}"));

        var manifest = string.Join(Environment.NewLine, lines);
        return string.IsNullOrWhiteSpace(systemMessage)
            ? manifest
            : systemMessage.TrimEnd() + Environment.NewLine + Environment.NewLine + manifest;
    }

    private static void Skip(
        ILogger logger,
        ChatImageExecutionContextItem item,
        string outcome,
        string reason,
        List<ChatImageExecutionContextItem> skipped)
    {
        logger.LogInformation(
            "Chat image {ImageId} ({FileName}) was not sent inline to Pi: outcome {Outcome}, reason: {Reason}.",
            item.ImageId,
            item.FileName,
            outcome,
            reason);
        skipped.Add(item);
    }

    /// <summary>One image that will travel inline, paired with the identifier that joins it back.</summary>
    internal sealed record InlineImage(string ImageId, PiImageAttachment Attachment);

    internal sealed record Result(
        IReadOnlyList<InlineImage> Images,
        IReadOnlyList<ChatImageExecutionContextItem> Skipped);
}

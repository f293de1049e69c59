using Microsoft.Extensions.Logging;
using TallaTia.Libs.Imaging;
using CalsaBex.ClaudeHelper.AI.Mappers;

namespace CalsaBex.ClaudeHelper.AI.Providers;

/// <summary>
/// Prepares the chat-image context items one Codebuddy turn carries inline,
/// through the shared <see cref="IModelImagePreparer"/>.
/// </summary>
internal static class CodebuddyChatImagePreparation
{
    /// <summary>
    /// The ceiling of 10 images per prompt.
    /// </summary>
    internal const int MaxImagesPerRequest = 10;

    /// <summary>
    /// The 20 MiB ceiling for the prepared bytes of one prompt.
    /// </summary>
    internal const long MaxPreparedBytesPerRequest = 20L * 1024 * 1024;

    /// <summary>
    /// The media types verified for inline delivery to Codebuddy.
    /// </summary>
    internal static readonly IReadOnlyList<string> SupportedMediaTypes =
    [
        "image/png",
        "image/jpeg",
        "image/webp",
        "image/gif"
    ];

    /// <summary>
    /// Reads, verifies, and packages the usable items in arrival order, up to
    /// the per-request ceilings. Items over a ceiling, missing on disk, not
    /// preparable, or outside the supported media types come back as
    /// <see cref="Result.Skipped"/>, each logged with its reason.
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

            // Once ten images are accepted, each later item is skipped without touching the disk
            // or the preparer, but is still logged and listed.
            if (images.Count >= MaxImagesPerRequest)
            {
                Skip(
                    logger,
                    item,
                    "CapExceeded",
                    $"the {MaxImagesPerRequest}-image limit for one prompt was reached",
                    skipped);
                continue;
            }

            if (!File.Exists(item.StoragePath))
            {
                Skip(logger, item, "FileMissing", "the image file is no longer on disk", skipped);
                continue;
            }

            PreparedImage prepared;
            try
            {
                prepared = await preparer.PrepareAsync(item.StoragePath, ModelImageLimits.Default, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                Skip(logger, item, "PreparerFailed", $"the preparer raised {ex.GetType().Name}", skipped);
                continue;
            }

            if (!prepared.IsUsable)
            {
                Skip(logger, item, prepared.Outcome.ToString(), prepared.Reason ?? "not preparable", skipped);
                continue;
            }

            // The media type is matched ordinally, so it must equal a listed value exactly, letter
            // case included.
            if (prepared.MediaType is null
                || !SupportedMediaTypes.Contains(prepared.MediaType, StringComparer.Ordinal))
            {
                Skip(
                    logger,
                    item,
                    "UnsupportedMediaType",
                    "the media type has not been verified for inline delivery to Codebuddy",
                    skipped);
                continue;
            }

            // A skipped oversized image does not end the loop; a smaller image later on can still
            // fit. Example: with 18 MiB taken, a 3 MiB image is skipped but a 1 MiB one after it
            // is sent.
            if (preparedBytes + prepared.PreparedByteLength > MaxPreparedBytesPerRequest)
            {
                Skip(logger, item, "CapExceeded", "the 20 MiB total for one prompt would be exceeded", skipped);
                continue;
            }

            // The total grows only for images actually added, so skipped items never count toward
            // the 20 MiB limit.
            preparedBytes += prepared.PreparedByteLength;
            images.Add(new InlineImage(
                item.ImageId,
                item.FileName,
                prepared.MediaType,
                prepared.Bytes,
                BuildManifestRow(item)));
        }

        // Nothing is logged when no image is sent; each skip has already been logged by Skip.
        if (images.Count > 0)
        {
            logger.LogInformation(
                "Sending {ImageCount} chat image(s) inline to Codebuddy: {MediaTypes}, {ByteCount} bytes in total.",
                images.Count,
                string.Join(", ", images.Select(image => image.MediaType)),
                preparedBytes);
        }

        return new Result(images, skipped);
    }

    /// <summary>
    /// Manifest rows for every item, whether sent inline or not.
    /// </summary>
    internal static IReadOnlyList<string> ManifestRows(IReadOnlyList<ChatImageExecutionContextItem> items) =>
        items.Select(BuildManifestRow).ToList();

    /// <summary>
    /// Built from the item itself, not the prepared image, so rows for skipped items look the same
    /// as rows for sent ones.
    /// </summary>
    internal static string BuildManifestRow(ChatImageExecutionContextItem item) =>
        $"- {item.FileName} | {item.ContentType} | session={item.SessionId} | image={item.ImageId} | path={item.StoragePath}";

    private static void Skip(
        ILogger logger,
        ChatImageExecutionContextItem item,
        string outcome,
        string reason,
        List<ChatImageExecutionContextItem> skipped)
    {
        logger.LogInformation(
            "Chat image {ImageId} ({FileName}) was not sent inline to Codebuddy: outcome {Outcome}, reason: {Reason}.",
            item.ImageId,
            item.FileName,
            outcome,
            reason);
        // Every skipped item is both logged and added to the list, so the caller sees the same set
        // that the log reports.
        skipped.Add(item);
    }

    /// <summary>
    /// One prepared image awaiting inline delivery, with its manifest row.
    /// </summary>
    internal sealed record InlineImage(
        string ImageId,
        string FileName,
        string MediaType,
        ReadOnlyMemory<byte> Bytes,
        string ManifestRow);

    internal sealed record Result(
        IReadOnlyList<InlineImage> Images,
        IReadOnlyList<ChatImageExecutionContextItem> Skipped);
}

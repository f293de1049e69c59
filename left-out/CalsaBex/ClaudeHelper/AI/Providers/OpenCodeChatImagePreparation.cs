using TallaTia.Libs.Imaging;
using Microsoft.Extensions.Logging;
using CalsaBex.ClaudeHelper.AI.Mappers;

namespace CalsaBex.ClaudeHelper.AI.Providers;

/// <summary>
/// Prepares one request's chat images for inline delivery to an OpenCode attempt. An image that
/// cannot be prepared, or does not fit the per-request caps, is skipped and routed to the
/// text-manifest path rather than failing the request; the prepared bytes are held only for this
/// request.
/// </summary>
internal static class OpenCodeChatImagePreparation
{
    /// <summary>The image limits the chat image preparation path uses.</summary>
    internal static readonly ModelImageLimits ImageLimits = ClaudeChatImagePreparation.ImageLimits;

    /// <summary>The most images sent inline per request; further images fall back to path text.</summary>
    internal const int MaxImagesPerRequest = 10;

    /// <summary>The total prepared-byte budget per request.</summary>
    internal const long MaxPreparedBytesPerRequest = 20 * 1024 * 1024;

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

            // Once ten images are accepted, every remaining item is skipped without touching disk
            // or the preparer.
            if (images.Count >= MaxImagesPerRequest)
            {
                Skip(logger, item, "CapExceeded", $"the {MaxImagesPerRequest}-image limit for one prompt was reached", skipped);
                continue;
            }

            // Checking existence first gives a missing file its own outcome instead of a preparer
            // failure.
            if (!File.Exists(item.StoragePath))
            {
                Skip(logger, item, "FileMissing", "the image file is no longer on disk", skipped);
                continue;
            }

            PreparedImage prepared;
            try
            {
                prepared = await preparer.PrepareAsync(item.StoragePath, ImageLimits, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception exception) when (exception is not OperationCanceledException)
            {
                // Preparer failures skip only this image; cancellation is excluded so it still
                // aborts the whole request.
                Skip(logger, item, "PreparerFailed", $"the preparer raised {exception.GetType().Name}", skipped);
                continue;
            }

            if (!prepared.IsUsable)
            {
                // The preparer's own outcome name becomes the logged outcome, with a generic
                // reason when it gives none.
                Skip(logger, item, prepared.Outcome.ToString(), prepared.Reason ?? "not preparable", skipped);
                continue;
            }

            // An image that would overflow the budget is skipped, but later smaller images can
            // still fit. For example, with 18 MiB used, a 3 MiB image is skipped and a 1 MiB one
            // after it is accepted.
            if (preparedBytes + prepared.PreparedByteLength > MaxPreparedBytesPerRequest)
            {
                Skip(logger, item, "CapExceeded", "the 20 MiB total for one prompt would be exceeded", skipped);
                continue;
            }

            // Only accepted images count toward the byte budget, so skipped images never consume
            // it.
            preparedBytes += prepared.PreparedByteLength;
            images.Add(new InlineImage(item.FileName, prepared.MediaType, prepared.Bytes));
        }

        if (images.Count > 0)
        {
            logger.LogInformation(
                "Sending {ImageCount} chat image(s) inline to OpenCode: {MediaTypes}, {ByteCount} bytes in total.",
                images.Count,
                string.Join(", ", images.Select(image => image.MediaType)),
                preparedBytes);
        }

        return new Result(images, skipped);
    }

    /// <summary>
    /// Appends the path manifest for the images that were not sent inline, so a turn never misses
    /// an attached image (<seealso cref="Result.Skipped"/>). Returns <paramref name="promptText"/>
    /// unchanged when nothing was skipped.
    /// </summary>
    internal static string AppendManifest(string promptText, IReadOnlyList<ChatImageExecutionContextItem> items)
    {
        // Callers pass Result.Skipped here, so an empty skip list leaves the prompt as it was.
        if (items.Count == 0)
        {
            return promptText;
        }

        var lines = new List<string> { "Chat image attachments are available on the local filesystem:" };
        lines.AddRange(items.Select(item =>
            $"- {item.FileName} | {item.ContentType} | session={item.SessionId} | image={item.ImageId} | path={item.StoragePath}"));

        // Trailing whitespace is trimmed so exactly one blank line separates the prompt from the
        // manifest.
        return promptText.TrimEnd() + Environment.NewLine + Environment.NewLine + string.Join(Environment.NewLine, lines);
    }

    private static void Skip(
        ILogger logger,
        ChatImageExecutionContextItem item,
        string outcome,
        string reason,
        List<ChatImageExecutionContextItem> skipped)
    {
        logger.LogInformation(
            "Chat image {ImageId} ({FileName}) was not sent inline to OpenCode: outcome {Outcome}, reason: {Reason}.",
            item.ImageId,
            item.FileName,
            outcome,
            reason);
        // Skipped items keep input order so the manifest lists them as attached.
        skipped.Add(item);
    }

    /// <summary>One prepared image, bounded to this request.</summary>
    /// <param name="FileName">The original attachment file name.</param>
    /// <param name="MediaType">The prepared media type.</param>
    /// <param name="Bytes">The prepared bytes, held only for this request's own attempt.</param>
    internal sealed record InlineImage(string FileName, string MediaType, ReadOnlyMemory<byte> Bytes);

    /// <param name="Images">The images prepared within the caps, in original order.</param>
    /// <param name="Skipped">Items routed back to the text-manifest path because preparation failed or the request's caps were reached.</param>
    internal sealed record Result(IReadOnlyList<InlineImage> Images, IReadOnlyList<ChatImageExecutionContextItem> Skipped);
}

/*
 * Turns a run's chat image items into inline dsh attachments. Items are handled in order, and each
 * one is passed to the injected preparer under fixed model image limits. An item is attached only
 * if all of these hold: fewer than the image cap are attached so far, the preparer returns without
 * an exception, the result is usable, its media type is allowed, and the running byte total stays
 * within the cap. Any other item is logged as a warning and kept only as a manifest row that
 * points to its stored path. ManifestRows builds rows for every item without preparing any of
 * them.
 */
using System.Runtime.CompilerServices;
using TallaTia.Libs.Core.Acp;
using TallaTia.Libs.Imaging;
using TallaTia.Libs.Providers.Dsh;
using Microsoft.Extensions.Logging;
using CalsaBex.ClaudeHelper.AI.Mappers;

namespace CalsaBex.ClaudeHelper.AI.Providers;

internal static class DshChatImagePreparation
{
    /// <summary>
    /// The same limits are passed to every preparer call.
    /// </summary>
    internal static readonly ModelImageLimits ImageLimits = ModelImageLimits.Default;
    internal const int MaxImagesPerRequest = 10;
    /// <summary>
    /// 20 MiB is 20,971,520 bytes, and it is measured against the summed prepared lengths.
    /// </summary>
    internal const long MaxPreparedBytesPerRequest = 20 * 1024 * 1024;

    internal sealed record Result(
        IReadOnlyList<DshImageAttachment> Attachments,
        IReadOnlyList<string> ManifestRows)
    {
        internal static Result Empty { get; } = new([], []);
    }

    internal static async Task<Result> PrepareAsync(
        IReadOnlyList<ChatImageExecutionContextItem> items,
        IModelImagePreparer preparer,
        ILogger logger,
        CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(items);
        ArgumentNullException.ThrowIfNull(preparer);
        ArgumentNullException.ThrowIfNull(logger);

        var attachments = new List<DshImageAttachment>();
        var manifestRows = new List<string>();
        long preparedBytes = 0;

        foreach (var item in items)
        {
            // Checked before each item, so cancellation stops the loop between preparations. A
            // cancellation thrown by the preparer also escapes, because the catch filter below
            // lets it through.
            cancellationToken.ThrowIfCancellationRequested();
            // The count is checked before preparing, so once 10 images are attached, the remaining
            // items are skipped without calling the preparer.
            if (attachments.Count >= MaxImagesPerRequest)
            {
                Skip(logger, item, "CapExceeded", $"the {MaxImagesPerRequest}-image limit for one run was reached", manifestRows);
                continue;
            }

            PreparedImage prepared;
            try
            {
                prepared = await preparer.PrepareAsync(item.StoragePath, ImageLimits, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                Skip(logger, item, "PreparerFailed", $"the preparer raised {ex.GetType().Name}", manifestRows);
                continue;
            }

            if (!prepared.IsUsable)
            {
                Skip(logger, item, prepared.Outcome.ToString(), prepared.Reason ?? "not preparable", manifestRows);
                continue;
            }

            if (!AcpImageInputLimits.IsAllowedMediaType(prepared.MediaType))
            {
                Skip(logger, item, "UnsupportedMediaType", $"{prepared.MediaType ?? "unknown"} is not accepted by dsh", manifestRows);
                continue;
            }

            // The loop continues rather than stopping here. For example, with 18 MiB already
            // accepted, a 3 MiB image is skipped, but a later 1 MiB image is still attached.
            if (preparedBytes + prepared.PreparedByteLength > MaxPreparedBytesPerRequest)
            {
                Skip(logger, item, "CapExceeded", $"the {MaxPreparedBytesPerRequest / (1024 * 1024)} MiB total for one run would be exceeded", manifestRows);
                continue;
            }

            preparedBytes += prepared.PreparedByteLength;
            attachments.Add(new DshImageAttachment(item.ImageId, prepared.MediaType, prepared.Bytes.ToArray(), ManifestRow(item)));
        }

        // Nothing is logged at information level when every item was skipped.
        if (attachments.Count > 0)
        {
            // Media type, count and byte length only -- never the inline payload.
            logger.LogInformation(
                "Sending {ImageCount} chat image(s) inline to dsh: {Images}, {ByteCount} bytes in total.",
                attachments.Count,
                string.Join(", ", attachments.Select(image => $"{image.ImageId} {image.MediaType} {image.Bytes.Length}B")),
                preparedBytes);
        }

        return new Result(attachments, manifestRows);
    }

    internal static IReadOnlyList<string> ManifestRows(IReadOnlyList<ChatImageExecutionContextItem> items)
        => items.Select(ManifestRow).ToArray();

    /// <summary>
    /// Example row: "- a.png | image/png | session=s1 | image=i1 | path=/data/a.png".
    /// </summary>
    private static string ManifestRow(ChatImageExecutionContextItem item)
        => $"- {item.FileName} | {item.ContentType} | session={item.SessionId} | image={item.ImageId} | path={item.StoragePath}";

    /// <summary>
    /// Logs the outcome and reason, then appends the item's row, so a skipped item still appears
    /// among the manifest rows.
    /// </summary>
    private static void Skip(ILogger logger, ChatImageExecutionContextItem item, string outcome, string reason, List<string> manifestRows)
    {
        logger.LogWarning(
            "dsh chat image {ImageId} ({FileName}) is listed by path only: {Outcome}, {Reason}.",
            item.ImageId,
            item.FileName,
            outcome,
            reason);
        manifestRows.Add(ManifestRow(item));
    }
}

using System.Text.RegularExpressions;
using TallaTia.Libs.Imaging;
using TallaTia.Libs.Providers.Codex;
using Microsoft.Extensions.Logging;
using CalsaBex.ClaudeHelper.AI.Mappers;

namespace CalsaBex.ClaudeHelper.AI.Providers;

/// <summary>
/// Turns the chat images on a turn into the inline image entries that travel to
/// Codex CLI, and records the ones that could not travel inline so the manifest can
/// name them.
/// </summary>
internal static class CodexChatImagePreparation
{
    /// <summary>
    /// The limits a chat image is prepared against: <see cref="ModelImageLimits.Default"/>.
    /// </summary>
    internal static readonly ModelImageLimits ImageLimits = ModelImageLimits.Default;

    /// <summary>The Codex CLI release that first accepts an image input.</summary>
    internal static readonly Version MinimumImageInputVersion = new(0, 163, 0);

    /// <summary>Most images one run may carry inline; further ones fall back to the manifest.</summary>
    internal const int MaxImagesPerRequest = 10;

    /// <summary>
    /// Most total bytes one run may prepare inline; an image that would exceed it
    /// falls back to the manifest instead.
    /// </summary>
    internal const long MaxPreparedBytesPerRequest = 20L * 1024 * 1024;

    /// <summary>
    /// Takes the first run of two to four dot-separated numbers, so "codex-cli 0.163.2 (beta)"
    /// yields "0.163.2".
    /// </summary>
    private static readonly Regex VersionPattern = new(@"\d+(\.\d+){1,3}", RegexOptions.CultureInvariant);

    /// <summary>
    /// Classifies the <c>--version</c> report of this machine's CLI against
    /// <see cref="MinimumImageInputVersion"/>.
    /// </summary>
    internal static ImageInputSupport ClassifyCliVersion(string? reportedVersion)
    {
        if (string.IsNullOrWhiteSpace(reportedVersion))
        {
            return ImageInputSupport.Unknown;
        }

        var match = VersionPattern.Match(reportedVersion);
        // Version.TryParse rejects parts too large for an int, which then reads as Unknown instead
        // of throwing.
        if (!match.Success || !Version.TryParse(match.Value, out var parsed))
        {
            return ImageInputSupport.Unknown;
        }

        // A missing build number counts as 0; only the numeric core is compared.
        var comparable = new Version(parsed.Major, parsed.Minor, Math.Max(parsed.Build, 0));
        // Revision is dropped; for example "0.163" becomes 0.163.0 and is Supported, while
        // "0.162.9" is Unsupported.
        return comparable >= MinimumImageInputVersion ? ImageInputSupport.Supported : ImageInputSupport.Unsupported;
    }

    /// <summary>
    /// Prepares each item's stored original in order. The image count cap is checked before
    /// an item is offered to the preparer, the byte cap after it has been prepared.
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
            // Checked once per item, so a cancelled run stops between images, not partway through
            // one.
            cancellationToken.ThrowIfCancellationRequested();

            // Counts only images actually accepted, so skipped items do not use up the ten slots;
            // every item after the tenth is skipped without being prepared.
            if (images.Count >= MaxImagesPerRequest)
            {
                Skip(logger, item, $"CapExceeded", $"the {MaxImagesPerRequest}-image limit for one run was reached", skipped);
                continue;
            }

            PreparedImage prepared;
            try
            {
                // The stored original is prepared against the shared limits, so the bytes counted
                // below are the prepared size, not the file size.
                prepared = await preparer.PrepareAsync(item.StoragePath, ImageLimits, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception exception) when (exception is not OperationCanceledException)
            {
                // An exception from the preparer skips the image rather than failing the run.
                Skip(logger, item, "PreparerFailed", $"the preparer raised {exception.GetType().Name}", skipped);
                // Cancellation is excluded from the filter so it still ends the run instead of
                // being logged as a skip.
                continue;
            }

            if (!prepared.IsUsable)
            {
                // Reuses the preparer's own outcome name so the log reads the same as its report.
                Skip(logger, item, prepared.Outcome.ToString(), prepared.Reason ?? "not preparable", skipped);
                continue;
            }

            // A usable image can still be in a format the CLI refuses; that is checked before it
            // takes up any byte budget.
            if (!CodexImageAttachment.IsSupportedMediaType(prepared.MediaType))
            {
                Skip(logger, item, "UnsupportedMediaType", $"{(prepared.MediaType ?? "unknown")} is not accepted by Codex CLI", skipped);
                continue;
            }

            // The check runs per image, so an oversized image is skipped while a later, smaller
            // one can still fit; for example with 19 MiB used, a 2 MiB image is skipped and a 512
            // KiB one is kept.
            if (preparedBytes + prepared.PreparedByteLength > MaxPreparedBytesPerRequest)
            {
                Skip(logger, item, "CapExceeded", "the 20 MiB total for one run would be exceeded", skipped);
                continue;
            }

            preparedBytes += prepared.PreparedByteLength;
            // The null-forgiving reads rely on IsUsable and the media type check above
            // guaranteeing both values.
            images.Add(new InlineImage(item.ImageId, new CodexImageAttachment(prepared.MediaType!, prepared.Bytes!)));
        }

        // Nothing is logged when no image went inline; each skip was already logged on its own.
        if (images.Count > 0)
        {
            logger.LogInformation(
                "Sending {ImageCount} chat image(s) inline to Codex CLI: {Images}, {ByteCount} bytes in total.",
                images.Count,
                string.Join(", ", images.Select(image => $"{image.ImageId} {image.Attachment.MediaType} {image.Attachment.Data.Length}B")),
                preparedBytes);
        }

        return new Result(images, skipped);
    }

    /// <summary>
    /// Appends the reference manifest for items that did not travel inline, so a file that was
    /// not sent is named rather than silently absent.
    /// </summary>
    internal static string? AppendSkippedManifest(string? systemMessage, IReadOnlyList<ChatImageExecutionContextItem> skipped)
    {
        // With nothing skipped the message is returned unchanged, including null.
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
        // A blank message is replaced by the manifest alone; otherwise trailing whitespace is
        // trimmed and one blank line separates the two.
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
            "Chat image {ImageId} ({FileName}) was not sent inline to Codex CLI: outcome {Outcome}, reason: {Reason}.",
            item.ImageId,
            item.FileName,
            outcome,
            reason);
        // The item is kept in input order so the manifest lists skips in the order the images were
        // given.
        skipped.Add(item);
    }

    /// <summary>One image that will travel inline, paired with the identifier that joins it back.</summary>
    internal sealed record InlineImage(string ImageId, CodexImageAttachment Attachment);

    /// <summary>The preparation outcome for one turn.</summary>
    internal sealed record Result(
        IReadOnlyList<InlineImage> Images,
        IReadOnlyList<ChatImageExecutionContextItem> Skipped)
    {
        internal static Result Empty { get; } = new(Array.Empty<InlineImage>(), Array.Empty<ChatImageExecutionContextItem>());
    }

    /// <summary>How the installed CLI's own report relates to the boundary.</summary>
    internal enum ImageInputSupport
    {
        Supported,
        Unsupported,
        Unknown,
    }
}

using TallaTia.Libs.Imaging;
using TallaTia.Libs.Providers.Copilot;
using Microsoft.Extensions.Logging;
using CalsaBex.ClaudeHelper.AI.Mappers;

namespace CalsaBex.ClaudeHelper.AI.Providers;

/// <summary>
/// Decides, per image, whether a chat image is handed to GitHub Copilot inline with the prompt or
/// left for the agent to open from disk. This is provider behaviour, so it lives with the Copilot
/// adapter instead of leaking Copilot's capability shape and 20 MiB ceiling into the domain services.
/// </summary>
internal static class CopilotChatImagePreparation
{
    /// <summary>
    /// The default limit on images handed to the model in one prompt, used when the capability does
    /// not advertise a positive limit of its own.
    /// </summary>
    internal const int DefaultMaxImagesPerRequest = 10;

    /// <summary>
    /// The prepared-byte total ceiling for one message, accumulated over the images sent inline.
    /// </summary>
    internal const long MaxPreparedBytesPerRequest = 20 * 1024 * 1024;

    /// <summary>
    /// Used when the capability advertises no media types, or an empty list, so the inline check
    /// never runs against nothing.
    /// </summary>
    internal static readonly IReadOnlyList<string> DefaultSupportedMediaTypes = ["image/png", "image/jpeg", "image/gif", "image/webp"];

    /// <summary>
    /// Builds the preparation limits from a provider capability, falling back to the injected defaults
    /// for anything the capability leaves unspecified.
    /// </summary>
    /// <remarks>
    /// The per-size fallback deliberately takes the *minimum* of the image library's default, the
    /// capability's own <c>max_prompt_image_size</c>, and Copilot's hard 64 MiB per-file cap
    /// (<c>CopilotModelImageCapability.MaxPromptImageSize</c>). Using the capability size alone would
    /// let a caller exceed the 64 MiB file cap and then silently degrade per-image to a read-path
    /// reference instead of producing an inline image.
    /// </remarks>
    internal static ModelImageLimits BuildLimits(CopilotModelImageCapability capability)
    {
        ArgumentNullException.ThrowIfNull(capability);

        // Starts from the image library's default ceiling; the capability can only lower it, never
        // raise it, because the smaller of the two wins.
        long maxBytes = ModelImageLimits.Default.MaxBytes;
        // A missing, zero or negative advertised size is ignored and the library default stands.
        if (capability.MaxPromptImageSize is { } maxPromptImageSize && maxPromptImageSize > 0)
        {
            // Copilot's hard 64 MiB per-file cap (CopilotModelImageCapability.MaxPromptImageSize). Clamp the
            // configured size to it so the caller's own default can never cross the file cap, which would
            // just degrade per-image to a read-path reference instead of producing an inline image.
            maxBytes = Math.Min(maxBytes, maxPromptImageSize);
        }

        return new ModelImageLimits
        {
            MaxBytes = maxBytes,
        };
    }

    internal static int MaxImagesFor(CopilotModelImageCapability capability)
    {
        // Zero or negative counts fall back to the default, so a capability can never switch
        // inline images off this way.
        if (capability.MaxPromptImages is { } advertised && advertised > 0)
        {
            return advertised;
        }

        return DefaultMaxImagesPerRequest;
    }

    internal static IReadOnlyList<string> SupportedMediaTypesFor(CopilotModelImageCapability capability)
    {
        return capability.SupportedMediaTypes is { Count: > 0 } mediaTypes
            ? mediaTypes
            : DefaultSupportedMediaTypes;
    }

    internal static async Task<Result> PrepareAsync(
        IReadOnlyList<ChatImageExecutionContextItem> items,
        CopilotModelImageCapability capability,
        IModelImagePreparer preparer,
        ILogger logger,
        CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(items);
        ArgumentNullException.ThrowIfNull(capability);
        ArgumentNullException.ThrowIfNull(preparer);
        ArgumentNullException.ThrowIfNull(logger);

        var limits = BuildLimits(capability);
        var maxImages = MaxImagesFor(capability);
        var supportedMediaTypes = SupportedMediaTypesFor(capability);

        var images = new List<InlineImage>();
        var skipped = new List<ChatImageExecutionContextItem>();
        long preparedBytes = 0;

        foreach (var item in items)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Once the count limit is hit, every later item goes to the manifest, so earlier items
            // in the list win the inline slots.
            if (images.Count >= maxImages)
            {
                Skip(logger, item, "CapExceeded", $"the {maxImages}-image limit for one prompt was reached", skipped);
                continue;
            }

            // Checked before preparing so a file deleted after upload is reported as missing
            // instead of surfacing as a preparer failure.
            if (!File.Exists(item.StoragePath))
            {
                Skip(logger, item, "FileMissing", "the image file is no longer on disk", skipped);
                continue;
            }

            PreparedImage prepared;
            try
            {
                // The same limits object is shared across the loop; only the running total below
                // tracks bytes across images.
                prepared = await preparer.PrepareAsync(item.StoragePath, limits, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                // PrepareAsync is meant not to throw for an image problem, but a throw here must
                // not take the whole request down -- fall back to a reference for this image and
                // let the next one prepare cleanly.
                Skip(logger, item, "PreparerFailed", $"the preparer raised {ex.GetType().Name}", skipped);
                // Cancellation is deliberately not caught, so a cancelled request stops the whole
                // loop instead of skipping image by image.
                continue;
            }

            if (!prepared.IsUsable)
            {
                Skip(logger, item, prepared.Outcome.ToString(), prepared.Reason ?? "not preparable", skipped);
                continue;
            }

            // Checked after preparation because the preparer may re-encode, so only the output
            // type matters, not the uploaded content type.
            if (!IsAccepted(prepared.MediaType, supportedMediaTypes))
            {
                // The preparer re-encoded the image but the model rejects the result; a silent
                // success here would drop the attachment without the agent ever knowing why.
                Skip(logger, item, "UnsupportedMediaType", $"the model does not accept {prepared.MediaType}", skipped);
                continue;
            }

            // An image that would overflow the total is skipped, but later smaller ones can still
            // fit; for example, with 18 MiB already used, a 3 MiB image is skipped and a 1 MiB one
            // after it is sent.
            if (preparedBytes + prepared.PreparedByteLength > MaxPreparedBytesPerRequest)
            {
                Skip(logger, item, "CapExceeded", "the 20 MiB total for one message would be exceeded", skipped);
                continue;
            }

            // The total only grows for images actually sent, so skipped images never use up the 20
            // MiB budget.
            preparedBytes += prepared.PreparedByteLength;
            images.Add(new InlineImage(item.FileName, prepared.MediaType, prepared.Bytes));
        }

        if (images.Count > 0)
        {
            logger.LogInformation(
                "Sending {ImageCount} chat image(s) inline to GitHub Copilot: {MediaTypes}, {ByteCount} bytes in total.",
                images.Count,
                string.Join(", ", images.Select(image => image.MediaType)),
                preparedBytes);
        }

        return new Result(images, skipped);
    }

    /// <summary>
    /// Expects the skipped items from PrepareAsync; an empty list leaves the prompt unchanged.
    /// </summary>
    internal static string AppendManifest(string promptText, IReadOnlyList<ChatImageExecutionContextItem> items)
    {
        if (items.Count == 0)
        {
            return promptText;
        }

        var lines = new List<string>
        {
            "Chat image attachments that could not be sent inline are available on the local filesystem:"
        };

        lines.AddRange(items.Select(item =>
            $"- {item.FileName} | {item.ContentType} | session={item.SessionId} | image={item.ImageId} | path={item.StoragePath}"));

        var manifest = string.Join(Environment.NewLine, lines);
        // A blank prompt yields the manifest alone; otherwise trailing whitespace is trimmed and
        // one blank line separates prompt and manifest.
        return string.IsNullOrWhiteSpace(promptText)
            ? manifest
            : $"{promptText.TrimEnd()}{Environment.NewLine}{Environment.NewLine}{manifest}";
    }

    private static bool IsAccepted(string mediaType, IReadOnlyList<string> supportedMediaTypes)
    {
        // Matching ignores case, so "IMAGE/PNG" is accepted against "image/png"; a null media type
        // is always rejected.
        return mediaType is not null
            && supportedMediaTypes.Any(supported => string.Equals(supported, mediaType, StringComparison.OrdinalIgnoreCase));
    }

    private static void Skip(
        ILogger logger,
        ChatImageExecutionContextItem item,
        string outcome,
        string reason,
        List<ChatImageExecutionContextItem> skipped)
    {
        logger.LogInformation(
            "Chat image {ImageId} ({FileName}) was not sent inline to GitHub Copilot: outcome {Outcome}, reason: {Reason}.",
            item.ImageId,
            item.FileName,
            outcome,
            reason);
        // Every skip lands in the list, so each item ends up in exactly one of Images or Skipped.
        skipped.Add(item);
    }

    internal sealed record InlineImage(string FileName, string MediaType, ReadOnlyMemory<byte> Bytes);

    internal sealed record Result(IReadOnlyList<InlineImage> Images, IReadOnlyList<ChatImageExecutionContextItem> Skipped);
}

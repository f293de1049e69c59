using TallaTia.Libs.Imaging.Engine;

namespace TallaTia.Libs.Imaging.Internal;

internal static class ErrorMapper
{
    /// <summary>Maps a recognizable native load or encode failure to the documented outcome classes.</summary>
    internal static AvifConversionException Map(Exception exception, ConversionStage stage)
    {
        // Already-classified exceptions pass through unchanged, so mapping twice keeps the first
        // code.
        if (exception is AvifConversionException already)
        {
            return already;
        }

        var inner = Unwrap(exception);
        // These mean the native library or one of its symbols could not be loaded, not that the
        // image is bad.
        if (inner is DllNotFoundException or BadImageFormatException or EntryPointNotFoundException)
        {
            return NativeUnavailable(inner);
        }

        if (inner is EngineLoadException)
        {
            return Corrupt(inner);
        }

        if (inner is EngineEncodeException)
        {
            return Encode(inner);
        }

        // Unrecognized failures are classified by stage: Encode maps to EncodeFailed, every other
        // stage to CorruptSource.
        return stage is ConversionStage.Encode ? Encode(inner) : Corrupt(inner);
    }

    /// <summary>Builds the native-unavailable outcome, optionally with a reason.</summary>
    internal static AvifConversionException NativeUnavailable(
        Exception? inner = null,
        string? reason = null,
        string? runtimeIdentifier = null)
    {
        // An explicit identifier overrides detection, so the message can name the platform the
        // caller checked.
        var rid = runtimeIdentifier ?? NativePlatform.DetectRuntimeIdentifier();
        var message = $"The AVIF native runtime is unavailable for runtime identifier '{rid}'. " +
                      $"Supported runtime identifiers: {NativePlatform.SupportedList}.";
        if (reason is not null)
        {
            message += " Reason: " + reason;
        }

        return new AvifConversionException(AvifErrorCode.NativeRuntimeUnavailable, message, inner);
    }

    private static AvifConversionException Corrupt(Exception inner)
    {
        return new AvifConversionException(AvifErrorCode.CorruptSource, "The source image could not be decoded.", inner);
    }

    private static AvifConversionException Encode(Exception inner)
    {
        return new AvifConversionException(AvifErrorCode.EncodeFailed, "The AVIF encoder failed to produce output.", inner);
    }

    /// <summary>
    /// Peels <see cref="TypeInitializationException"/> wrappers: .NET reports a P/Invoke marshaling failure on a
    /// static binding — for example a symbol the installed libvips build lacks — through the type initializer.
    /// </summary>
    private static Exception Unwrap(Exception exception)
    {
        var current = exception;
        // Loops through nested wrappers and stops at a wrapper that has no inner exception.
        while (current is TypeInitializationException { InnerException: { } inner })
        {
            current = inner;
        }

        return current;
    }
}

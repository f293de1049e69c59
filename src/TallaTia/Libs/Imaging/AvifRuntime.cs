using TallaTia.Libs.Imaging.Engine;
using TallaTia.Libs.Imaging.Internal;
using NetVips;
using static NetVips.Enums;

namespace TallaTia.Libs.Imaging;

/// <summary>
/// Data-only result of the libvips/libheif AVIF capability probe.
/// </summary>
/// <param name="RuntimeIdentifier">Canonical runtime identifier of the probed host.</param>
/// <param name="EncodingAvailable">Whether encoding a real image to AVIF succeeded and produced valid output.</param>
/// <param name="DecodableFormats">Source formats whose decoding was verified against a probe fixture.</param>
/// <param name="UnavailableReason">Diagnostic explaining a false <see cref="EncodingAvailable"/>; <see langword="null"/> when encoding works.</param>
public sealed record AvifRuntimeStatus(
    string RuntimeIdentifier,
    bool EncodingAvailable,
    IReadOnlyList<AvifSourceFormat> DecodableFormats,
    string? UnavailableReason)
{
    /// <summary>Whether AVIF encoding works in this process.</summary>
    public bool IsAvailable => EncodingAvailable && UnavailableReason is null;
}

/// <summary>
/// Exercises libvips/libheif the way <see cref="LibvipsAvifEngine"/> uses them, so the result describes what
/// actually works rather than which binaries happen to be present on disk.
/// </summary>
public static class AvifRuntime
{
    private static readonly object SettingsLock = new();
    private static readonly Lazy<AvifRuntimeStatus> ProbeResult = new(RunProbe, LazyThreadSafetyMode.ExecutionAndPublication);
    private static bool _cacheConfigured;
    private static bool _concurrencyConfigured;

    /// <summary>
    /// Runs the probe once per process and returns the cached status. Safe to call concurrently: the first caller runs
    /// the probe and every other caller waits for it.
    /// </summary>
    public static AvifRuntimeStatus Probe() => ProbeResult.Value;

    /// <summary>
    /// Applies the process-wide libvips settings the package needs: the operation cache is disabled, untrusted
    /// operations are blocked and the libvips thread count is derived from the allowed number of concurrent
    /// conversions. Only the first call changes anything; later calls return immediately and any concurrency
    /// argument they carry is ignored.
    /// </summary>
    internal static void ConfigureProcessWideSettings(int maxConcurrentConversions)
    {
        lock (SettingsLock)
        {
            if (!_cacheConfigured)
            {
                // A zero cache size stops libvips from keeping earlier operations and their
                // buffers alive between conversions.
                Cache.Max = 0;
                NetVips.NetVips.BlockUntrusted = true;
                _cacheConfigured = true;
            }

            // Concurrency is fixed by whichever caller arrives first; later callers with a
            // different limit keep the first value.
            if (!_concurrencyConfigured)
            {
                // Splits the processor count among the allowed concurrent conversions so they
                // together stay near one thread per core; for example 16 cores and 4 conversions
                // give 4 threads each. Both divisor and result are clamped to at least 1, so zero
                // or a negative count, or more conversions than cores, still yields one thread.
                NetVips.NetVips.Concurrency = Math.Max(1, Environment.ProcessorCount / Math.Max(1, maxConcurrentConversions));
                _concurrencyConfigured = true;
            }
        }
    }

    private static AvifRuntimeStatus RunProbe()
    {
        var runtimeIdentifier = NativePlatform.DetectRuntimeIdentifier();
        if (!NativePlatform.IsSupported(runtimeIdentifier))
        {
            // Unsupported hosts are reported without touching libvips, so no native load is
            // attempted.
            return Unavailable(runtimeIdentifier, $"\'{runtimeIdentifier}\' is not one of the supported runtime identifiers ({NativePlatform.SupportedList}).");
        }

        try
        {
            using (var image = NetVips.Image.Black(8, 8, 3))
            {
                // Checks the bytes for the AVIF signature instead of trusting a non-throwing call,
                // since success alone does not prove AV1 output. Effort 0 keeps the probe fast.
                if (!AvifFormat.IsAvif(image.HeifsaveBuffer(q: 50, compression: ForeignHeifCompression.Av1, effort: 0, keep: ForeignKeep.None)))
                {
                    return Unavailable(runtimeIdentifier, "The encoder produced output without an AVIF signature.");
                }
            }

            // Each source format is decoded through the same loader the engine uses, and any wrong
            // size or exception marks the whole runtime unavailable.
            foreach (var (format, bytes) in new[]
            {
                (AvifSourceFormat.Png, ProbeFixtures.Png),
                (AvifSourceFormat.Jpeg, ProbeFixtures.Jpeg),
                (AvifSourceFormat.WebP, ProbeFixtures.WebP),
                (AvifSourceFormat.Gif, ProbeFixtures.Gif),
                (AvifSourceFormat.Avif, ProbeFixtures.Avif),
            })
            {
                using var decoded = LibvipsAvifEngine.Load(bytes, format);
                // The fixtures are 8 by 8, so any other size means the decoder is not behaving
                // correctly.
                if (decoded.Width != 8 || decoded.Height != 8)
                {
                    return Unavailable(runtimeIdentifier, $"The {format} fixture decoded to an unexpected size.");
                }
            }

            // On success every probed format is reported; on failure the list is empty.
            return new AvifRuntimeStatus(
                runtimeIdentifier,
                EncodingAvailable: true,
                [AvifSourceFormat.Png, AvifSourceFormat.Jpeg, AvifSourceFormat.WebP, AvifSourceFormat.Gif, AvifSourceFormat.Avif],
                UnavailableReason: null);
        }
        catch (Exception exception)
        {
            return Unavailable(runtimeIdentifier, Describe(exception));
        }
    }

    private static AvifRuntimeStatus Unavailable(string runtimeIdentifier, string reason) =>
        new(runtimeIdentifier, EncodingAvailable: false, [], reason);

    private static string Describe(Exception exception)
    {
        // The real library failure is buried under type-initialization wrappers; report the part that explains it.
        var cause = exception;
        while (cause is TypeInitializationException && cause.InnerException is { } inner)
        {
            cause = inner;
        }

        // Only the first line of the message is kept so multi-line native errors fit into one
        // diagnostic.
        return $"{cause.GetType().Name}: {cause.Message.Split('\n', 2)[0].Trim()}";
    }
}

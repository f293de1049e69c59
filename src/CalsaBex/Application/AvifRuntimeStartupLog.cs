using Microsoft.Extensions.Logging;
using TallaTia.Libs.Imaging;

namespace CalsaBex.Application;

/// <summary>
/// Reports the AVIF runtime probe once at start: information when encoding works, a warning with the reason when
/// it does not. It only logs; the start goes on either way.
/// </summary>
internal static class AvifRuntimeStartupLog
{
    internal static void Log(ILogger logger, AvifRuntimeStatus status)
    {
        if (status.IsAvailable)
        {
            logger.LogInformation("AVIF encoding is available on {RuntimeIdentifier}.", status.RuntimeIdentifier);
            return;
        }

        logger.LogWarning(
            "AVIF encoding is unavailable on {RuntimeIdentifier}: {Reason}",
            status.RuntimeIdentifier,
            status.UnavailableReason ?? "the probe could not encode an image.");
    }
}

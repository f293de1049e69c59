using Microsoft.Extensions.Logging;

namespace CalsaBex.Web.DoubaoVoice.SDK.Audio;

/// <summary>
/// Audio validation result
/// </summary>
public class AudioValidatorResult
{
    public bool IsValid { get; set; }
    public int ByteCount { get; set; }
    public int SampleCount { get; set; }
    public int DurationMs { get; set; }
    public bool IsSilent { get; set; }
    public int SampleRate { get; set; }
}

/// <summary>
/// Audio validator for PCM data
/// </summary>
public class AudioValidator
{
    /// <summary>
    /// Below this size IsValid is false. At 16 kHz 16-bit mono, 1000 bytes is 500 samples, about 31
    /// ms.
    /// </summary>
    private const int MinimumByteCount = 1000;

    /// <summary>
    /// Validate PCM audio data
    /// </summary>
    public AudioValidatorResult Validate(byte[] pcmData, int sampleRate = 16000)
    {
        // pcmData must not be null. Samples are assumed to be 16-bit whatever the input, and an
        // odd trailing byte is dropped from the count. For example, 32000 bytes at 16000 Hz gives
        // 16000 samples and 1000 ms. A sampleRate of zero or less gives 0 ms.
        var result = new AudioValidatorResult
        {
            ByteCount = pcmData.Length,
            SampleRate = sampleRate
        };

        // Check minimum byte count
        result.IsValid = pcmData.Length >= MinimumByteCount;

        // Calculate sample count (16-bit = 2 bytes per sample)
        result.SampleCount = pcmData.Length / 2;

        // Calculate duration in milliseconds
        result.DurationMs = sampleRate > 0
            ? (int)(result.SampleCount * 1000L / sampleRate)
            : 0;

        // Check if audio is silent (all zeros)
        result.IsSilent = IsSilent(pcmData);

        return result;
    }

    /// <summary>
    /// Check if audio data contains only silence
    /// </summary>
    private static bool IsSilent(byte[] data)
    {
        if (data.Length == 0)
            return true;

        // Check if all bytes are zero
        for (int i = 0; i < data.Length; i += 2)
        {
            // Both bytes of each sample are tested, and an odd trailing byte is tested alone. Only
            // exact zeros count as silence, so faint noise makes the audio non-silent.
            var sample = data[i];
            if (sample != 0 || (i + 1 < data.Length && data[i + 1] != 0))
            {
                return false;
            }
        }

        return true;
    }
}

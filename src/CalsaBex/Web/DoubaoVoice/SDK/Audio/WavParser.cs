/*
 * Builds a WAV file in memory by writing the fixed 44-byte PCM header in little-endian order and
 * then the PCM bytes unchanged.
 */
using System.Text;

namespace CalsaBex.Web.DoubaoVoice.SDK.Audio;

/// <summary>
/// Builds the canonical 44-byte RIFF/WAVE header of PCM audio.
/// </summary>
public static class WavParser
{
    public const int HeaderSize = 44;

    /// <summary>
    /// Prefixes raw PCM with a WAV header describing it.
    /// </summary>
    public static byte[] CreateWavData(byte[] pcmData, int sampleRate, ushort channels, ushort bitsPerSample)
    {
        ArgumentNullException.ThrowIfNull(pcmData);
        // Bytes per frame; for example, 1 channel at 16 bits gives 2, and at 16000 Hz byteRate
        // becomes 32000.
        var blockAlign = (ushort)(channels * bitsPerSample / 8);
        var byteRate = (uint)(sampleRate * blockAlign);

        // The initial capacity equals the final length, so the stream does not have to grow.
        using var stream = new MemoryStream(HeaderSize + pcmData.Length);
        using var writer = new BinaryWriter(stream);
        writer.Write(Encoding.ASCII.GetBytes("RIFF"));
        // The RIFF size excludes the first 8 bytes: 36 remaining header bytes plus the data
        // length.
        writer.Write((uint)(36 + pcmData.Length));
        writer.Write(Encoding.ASCII.GetBytes("WAVE"));
        writer.Write(Encoding.ASCII.GetBytes("fmt "));
        writer.Write(16u);
        writer.Write((ushort)1);
        writer.Write(channels);
        writer.Write((uint)sampleRate);
        writer.Write(byteRate);
        writer.Write(blockAlign);
        writer.Write(bitsPerSample);
        writer.Write(Encoding.ASCII.GetBytes("data"));
        writer.Write((uint)pcmData.Length);
        writer.Write(pcmData);
        writer.Flush();
        return stream.ToArray();
    }
}

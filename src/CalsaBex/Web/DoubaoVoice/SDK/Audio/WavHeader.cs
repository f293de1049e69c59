/*
 * Plain data holders with no behavior. WavHeader has one property for each field of a canonical
 * RIFF/WAVE PCM header, and WavInfo carries decoded audio parameters together with the sample
 * bytes.
 */
using Microsoft.Extensions.Logging;

namespace CalsaBex.Web.DoubaoVoice.SDK.Audio;

/// <summary>
/// WAV header structure
/// </summary>
public class WavHeader
{
    public string ChunkId { get; set; } = string.Empty;
    public uint ChunkSize { get; set; }
    public string Format { get; set; } = string.Empty;
    public string Subchunk1Id { get; set; } = string.Empty;
    public uint Subchunk1Size { get; set; }
    /// <summary>
    /// A value of 1 means uncompressed PCM, which is the value WavParser writes.
    /// </summary>
    public ushort AudioFormat { get; set; }
    public ushort NumChannels { get; set; }
    public uint SampleRate { get; set; }
    public uint ByteRate { get; set; }
    public ushort BlockAlign { get; set; }
    public ushort BitsPerSample { get; set; }
    public string Subchunk2Id { get; set; } = string.Empty;
    public uint Subchunk2Size { get; set; }
}

/// <summary>
/// WAV audio information
/// </summary>
public class WavInfo
{
    public int Channels { get; set; }
    public int SampleWidth { get; set; }
    public int SampleRate { get; set; }
    public int FrameCount { get; set; }
    /// <summary>
    /// Defaults to an empty array, so a new WavInfo has no null audio data unless it is set
    /// explicitly.
    /// </summary>
    public byte[] AudioData { get; set; } = Array.Empty<byte>();
}

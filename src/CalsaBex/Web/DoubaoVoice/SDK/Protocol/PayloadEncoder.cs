using Microsoft.Extensions.Logging;
using System.Runtime.Versioning;
using CalsaBex.Web.DoubaoVoice.SDK.Audio;

namespace CalsaBex.Web.DoubaoVoice.SDK.Protocol;

/// <summary>
/// Payload encoder - Combines header, sequence, payload size, and payload
/// </summary>
public static class PayloadEncoder
{
    private static ILogger? _logger;

    /// <summary>
    /// Set logger for the encoder
    /// </summary>
    public static void SetLogger(ILogger logger)
    {
        _logger = logger;
    }

    /// <summary>
    /// Encode full client request (configuration message)
    /// </summary>
    public static byte[] EncodeFullClientRequest(string jsonPayload, int sequence = 0)
    {
        var header = ProtocolHeader.CreateFullClientRequest();
        // The size field below counts compressed bytes, not the JSON length.
        var compressedPayload = GzipCompressor.Compress(jsonPayload);

        // Payload structure including sequence number:
        // Header (4 bytes) + Sequence (4 bytes) + Payload Size (4 bytes) + Payload
        using var stream = new MemoryStream();
        using var writer = new BinaryWriter(stream);

        // Write header
        var headerBytes = HeaderEncoder.EncodeHeader(header);
        writer.Write(headerBytes);

        // Write sequence number (4 bytes, big-endian) - REQUIRED for non-terminating packets!
        var sequenceBytes = BitConverter.GetBytes(sequence);
        // BitConverter uses machine byte order, so little-endian hosts reverse it to get the
        // big-endian order the protocol expects. For example, sequence 1 is written as 00 00 00
        // 01.
        if (BitConverter.IsLittleEndian) Array.Reverse(sequenceBytes);
        writer.Write(sequenceBytes);

        // Write payload size (4 bytes, big-endian)
        var sizeBytes = BitConverter.GetBytes(compressedPayload.Length);
        if (BitConverter.IsLittleEndian) Array.Reverse(sizeBytes);
        writer.Write(sizeBytes);

        // Write payload
        writer.Write(compressedPayload);

        // The message length is always 12 plus the compressed payload length.
        return stream.ToArray();
    }

    /// <summary>
    /// Encode audio segment (audio data)
    /// </summary>
    /// <param name="audioData">PCM audio data</param>
    /// <param name="sequence">Sequence number</param>
    /// <param name="isLastSegment">Whether this is the last segment</param>
    /// <returns>Complete binary message</returns>
    public static byte[] EncodeAudioSegment(byte[] audioData, int sequence, bool isLastSegment)
    {
        // These defaults assume 16 kHz mono 16-bit PCM. Other formats must use the overload, or
        // the WAV header will describe the data wrongly.
        return EncodeAudioSegment(audioData, sequence, isLastSegment, 16000, 1, 16);
    }

    /// <summary>
    /// Encode audio segment with specific audio parameters
    /// </summary>
    /// <param name="pcmData">Raw PCM audio data</param>
    /// <param name="sequence">Sequence number</param>
    /// <param name="isLastSegment">Whether this is the last segment</param>
    /// <param name="sampleRate">Audio sample rate in Hz</param>
    /// <param name="channels">Number of audio channels</param>
    /// <param name="bitsPerSample">Bits per audio sample</param>
    /// <returns>Complete binary message</returns>
    public static byte[] EncodeAudioSegment(byte[] pcmData, int sequence, bool isLastSegment,
                                           int sampleRate, int channels, int bitsPerSample)
    {
        // isLastSegment drives both the header and the sign of the sequence written below.
        var header = ProtocolHeader.CreateAudioOnlyRequest(isLastSegment);
        // 添加WAV文件头，使PCM数据成为标准的WAV格式
        // 这是火山引擎实时语音识别API的要求
        var wavData = Audio.WavParser.CreateWavData(pcmData, sampleRate, (ushort)channels, (ushort)bitsPerSample);
        // The WAV header is compressed together with the PCM, so the size field covers both.
        var compressedPayload = GzipCompressor.Compress(wavData);

        // Use negative sequence number for the last packet instead of setting flags
        int actualSequence = isLastSegment ? -sequence : sequence;

        // Payload structure: Header (4 bytes) + Sequence (4 bytes) + Payload Size (4 bytes) + Payload
        using var stream = new MemoryStream();
        // Negating keeps a sequence of 0 at 0, so the last packet is negative only when sequence
        // is positive. For example, sequence 5 becomes -5, written as FF FF FF FB.
        using var writer = new BinaryWriter(stream);

        // Write header
        var headerBytes = HeaderEncoder.EncodeHeader(header);
        writer.Write(headerBytes);

        // Write sequence number (4 bytes, big-endian) - NEGATIVE for last packet
        var sequenceBytes = BitConverter.GetBytes(actualSequence);
        if (BitConverter.IsLittleEndian) Array.Reverse(sequenceBytes);
        writer.Write(sequenceBytes);

        // Write payload size (4 bytes, big-endian)
        var sizeBytes = BitConverter.GetBytes(compressedPayload.Length);
        if (BitConverter.IsLittleEndian) Array.Reverse(sizeBytes);
        writer.Write(sizeBytes);

        // Write payload
        writer.Write(compressedPayload);

        return stream.ToArray();
    }
}

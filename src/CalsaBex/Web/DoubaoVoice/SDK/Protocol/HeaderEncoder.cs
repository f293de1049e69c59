namespace CalsaBex.Web.DoubaoVoice.SDK.Protocol;

/// <summary>
/// Header encoder - Encodes protocol header to binary format
/// </summary>
public static class HeaderEncoder
{
    /// <summary>
    /// Encode a protocol header to binary format
    /// </summary>
    /// <param name="header">The header to encode</param>
    /// <returns>4-byte header</returns>
    public static byte[] EncodeHeader(ProtocolHeader header)
    {
        // ProtocolVersion must fit in 4 bits. A larger value loses its high bits in the byte cast.
        // For example, version 1 gives byte 0 = 0x11.
        var bytes = new byte[4];

        // Byte 0: Protocol Version (4 bits) + Header Size (4 bits)
        // Header Size is always 1 for our implementation (4 bytes)
        bytes[0] = (byte)((header.ProtocolVersion << 4) | 0x01);

        // Byte 1: Message Type (4 bits) + Message Type Flags (4 bits)
        bytes[1] = header.MessageTypeAndFlags;

        // Byte 2: Serialization Method (4 bits) + Compression Method (4 bits)
        bytes[2] = header.SerializationAndCompression;

        // Byte 3: Reserved (always 0)
        bytes[3] = 0x00;

        return bytes;
    }

    /// <summary>
    /// Create a header for full client request
    /// </summary>
    public static byte[] EncodeFullClientRequest()
    {
        var header = ProtocolHeader.CreateFullClientRequest();
        // The result is always exactly 4 bytes, because PayloadEncoder writes the sequence right
        // after it at a fixed offset.
        return EncodeHeader(header);
    }

    /// <summary>
    /// Create a header for audio only request
    /// </summary>
    public static byte[] EncodeAudioOnlyRequest(bool isLastSegment)
    {
        var header = ProtocolHeader.CreateAudioOnlyRequest(isLastSegment);
        return EncodeHeader(header);
    }
}

namespace CalsaBex.Web.DoubaoVoice.SDK.Protocol;

/// <summary>
/// The 4-byte header of every binary message of the speech protocol: version and header size,
/// message type and flags, serialization and compression, and a reserved byte. Each field is one
/// nibble.
/// </summary>
public sealed class ProtocolHeader
{
    public const byte Version1 = 0x1;

    public const byte FullClientRequest = 0x1;
    public const byte AudioOnlyRequest = 0x2;
    public const byte FullServerResponse = 0x9;
    public const byte ServerError = 0xF;

    public const byte FlagNoSequence = 0x0;
    public const byte FlagPositiveSequence = 0x1;
    public const byte FlagLastNoSequence = 0x2;
    public const byte FlagNegativeSequence = 0x3;

    public const byte SerializationNone = 0x0;
    public const byte SerializationJson = 0x1;

    public const byte CompressionNone = 0x0;
    public const byte CompressionGzip = 0x1;

    public byte ProtocolVersion { get; init; } = Version1;

    public byte MessageType { get; init; }

    public byte MessageTypeFlags { get; init; }

    public byte Serialization { get; init; }

    public byte Compression { get; init; }

    public byte MessageTypeAndFlags => (byte)((MessageType << 4) | (MessageTypeFlags & 0x0F));

    public byte SerializationAndCompression => (byte)((Serialization << 4) | (Compression & 0x0F));

    /// <summary>
    /// A message carries a sequence number after the header when its flags say so.
    /// </summary>
    public bool HasSequence => MessageTypeFlags is FlagPositiveSequence or FlagNegativeSequence;

    public bool IsLastPackage => MessageTypeFlags is FlagLastNoSequence or FlagNegativeSequence;

    /// <summary>
    /// The configuration message: gzip JSON with a sequence number.
    /// </summary>
    public static ProtocolHeader CreateFullClientRequest() => new()
    {
        MessageType = FullClientRequest,
        MessageTypeFlags = FlagPositiveSequence,
        Serialization = SerializationJson,
        Compression = CompressionGzip
    };

    /// <summary>
    /// An audio segment: gzip audio with a sequence number, negative on the last segment.
    /// </summary>
    public static ProtocolHeader CreateAudioOnlyRequest(bool isLastSegment) => new()
    {
        MessageType = AudioOnlyRequest,
        MessageTypeFlags = isLastSegment ? FlagNegativeSequence : FlagPositiveSequence,
        Serialization = SerializationNone,
        Compression = CompressionGzip
    };

    /// <summary>
    /// Reads the header at the start of a message; the header size nibble counts 4-byte words.
    /// </summary>
    public static ProtocolHeader Decode(ReadOnlySpan<byte> message, out int headerSize)
    {
        if (message.Length < 4)
        {
            throw new InvalidDataException($"A protocol message needs at least 4 header bytes, got {message.Length}.");
        }

        headerSize = (message[0] & 0x0F) * 4;
        if (headerSize < 4 || message.Length < headerSize)
        {
            throw new InvalidDataException($"Invalid protocol header size {headerSize} for a message of {message.Length} bytes.");
        }

        return new ProtocolHeader
        {
            ProtocolVersion = (byte)(message[0] >> 4),
            MessageType = (byte)(message[1] >> 4),
            MessageTypeFlags = (byte)(message[1] & 0x0F),
            Serialization = (byte)(message[2] >> 4),
            Compression = (byte)(message[2] & 0x0F)
        };
    }
}

// Stand-in for the streaming speech-recognition server that the voice proxy relays to, which can't
// be had. It speaks the same binary WebSocket protocol: each message is a 4-byte header (version
// and header size, message type and flags, serialization and compression, reserved), a big-endian
// sequence number, a big-endian payload size and a gzip payload. The first client message is the
// JSON configuration, then come audio segments (WAV), the last with a negative sequence. It does no
// recognition: each segment is answered with a JSON response carrying the audio duration received
// so far and one utterance spanning the segment, with empty text; the last answer is final.
// Run: dotnet run --project stubs/SpeechServer --urls http://localhost:5091, then set
// VoiceProxy:DoubaoEndpoint to ws://localhost:5091/asr.
using System.Buffers.Binary;
using System.IO.Compression;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;

var app = WebApplication.CreateBuilder(args).Build();
app.UseWebSockets();

app.Map("/asr", async context =>
{
    if (!context.WebSockets.IsWebSocketRequest
        || string.IsNullOrEmpty(context.Request.Headers["X-Api-App-Key"])
        || string.IsNullOrEmpty(context.Request.Headers["X-Api-Access-Key"]))
    {
        context.Response.StatusCode = StatusCodes.Status400BadRequest;
        return;
    }

    using var socket = await context.WebSockets.AcceptWebSocketAsync();
    var configured = false;
    var sampleRate = 16000;
    var bytesPerSample = 2;
    var channels = 1;
    var totalMs = 0;

    while (socket.State == WebSocketState.Open)
    {
        var message = await ReceiveAsync(socket);
        if (message is null)
        {
            break;
        }

        var messageType = message[1] >> 4;
        var flags = message[1] & 0x0F;
        var offset = (message[0] & 0x0F) * 4;
        var sequence = flags is 0x1 or 0x3 ? BinaryPrimitives.ReadInt32BigEndian(message.AsSpan(offset)) : 0;
        offset += flags is 0x1 or 0x3 ? 4 : 0;
        var size = BinaryPrimitives.ReadInt32BigEndian(message.AsSpan(offset));
        var payload = message.AsSpan(offset + 4, size).ToArray();
        if ((message[2] & 0x0F) == 0x1)
        {
            payload = Gunzip(payload);
        }

        if (messageType == 0x1)
        {
            using var config = JsonDocument.Parse(payload);
            var audio = config.RootElement.GetProperty("audio");
            sampleRate = audio.GetProperty("rate").GetInt32();
            bytesPerSample = audio.GetProperty("bits").GetInt32() / 8;
            channels = audio.GetProperty("channel").GetInt32();
            configured = true;
            await SendAsync(socket, Response(sequence, false, totalMs, null));
            continue;
        }

        if (messageType != 0x2 || !configured)
        {
            await SendAsync(socket, Error(45000001, "Expected the configuration request before audio"));
            break;
        }

        // The audio arrives as WAV; the data chunk length follows the 44-byte header.
        var pcmBytes = payload.Length >= 44 ? BinaryPrimitives.ReadInt32LittleEndian(payload.AsSpan(40)) : 0;
        var segmentMs = (int)(pcmBytes * 1000L / (sampleRate * bytesPerSample * channels));
        var startMs = totalMs;
        totalMs += segmentMs;
        var isLast = sequence < 0 || flags is 0x2 or 0x3;
        await SendAsync(socket, Response(isLast ? -Math.Abs(sequence) : sequence, isLast, totalMs, (startMs, totalMs)));
        if (isLast)
        {
            await socket.CloseAsync(WebSocketCloseStatus.NormalClosure, "finished", CancellationToken.None);
        }
    }
});

app.Run();

static async Task<byte[]?> ReceiveAsync(WebSocket socket)
{
    var buffer = new byte[8192];
    using var message = new MemoryStream();
    while (true)
    {
        var result = await socket.ReceiveAsync(buffer, CancellationToken.None);
        if (result.MessageType == WebSocketMessageType.Close)
        {
            return null;
        }

        message.Write(buffer, 0, result.Count);
        if (result.EndOfMessage)
        {
            return message.ToArray();
        }
    }
}

static Task SendAsync(WebSocket socket, byte[] message) =>
    socket.SendAsync(message, WebSocketMessageType.Binary, true, CancellationToken.None);

static byte[] Response(int sequence, bool isLast, int durationMs, (int Start, int End)? segment)
{
    var body = JsonSerializer.SerializeToUtf8Bytes(new
    {
        audio_info = new { duration = durationMs },
        result = new
        {
            text = string.Empty,
            utterances = segment is { } span
                ? new[] { new { text = string.Empty, definite = isLast, start_time = span.Start, end_time = span.End } }
                : []
        }
    });
    return Frame(0x9, isLast ? 0x3 : 0x1, sequence, Gzip(body));
}

static byte[] Error(int code, string text) => Frame(0xF, 0x0, code, Encoding.UTF8.GetBytes(text), compression: 0x0);

static byte[] Frame(int messageType, int flags, int sequenceOrCode, byte[] payload, int compression = 0x1)
{
    var message = new byte[12 + payload.Length];
    message[0] = 0x11;
    message[1] = (byte)((messageType << 4) | flags);
    message[2] = (byte)((0x1 << 4) | compression);
    BinaryPrimitives.WriteInt32BigEndian(message.AsSpan(4), sequenceOrCode);
    BinaryPrimitives.WriteInt32BigEndian(message.AsSpan(8), payload.Length);
    payload.CopyTo(message, 12);
    return message;
}

static byte[] Gzip(byte[] data)
{
    using var output = new MemoryStream();
    using (var gzip = new GZipStream(output, CompressionLevel.Fastest))
    {
        gzip.Write(data);
    }

    return output.ToArray();
}

static byte[] Gunzip(byte[] data)
{
    using var gzip = new GZipStream(new MemoryStream(data), CompressionMode.Decompress);
    using var output = new MemoryStream();
    gzip.CopyTo(output);
    return output.ToArray();
}

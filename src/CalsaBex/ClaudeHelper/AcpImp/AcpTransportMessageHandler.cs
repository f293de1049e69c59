using System.Buffers;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;
using Nerdbank.Streams;
using StreamJsonRpc;
using StreamJsonRpc.Protocol;
using Microsoft.Extensions.Logging;
using CalsaBex.Models;
using CalsaBex.ClaudeHelper.AcpImp.JsonRpcs;

namespace CalsaBex.ClaudeHelper.AcpImp;

/// <summary>
/// JSON-RPC message handler adapter for ACP transport with built-in fault tolerance
/// </summary>
/// <remarks>
/// <para>
/// This adapter bridges <see cref="IAcpTransport"/> (ACP layer) with StreamJsonRpc
/// (JSON-RPC layer), allowing ACP transports to be used seamlessly with
/// StreamJsonRpc's JsonRpc class. StreamJsonRpc handles all JSON-RPC protocol details
/// (request/response, error handling, notifications, cancellation), while the
/// underlying transports (StdioTransport, TcpTransport, etc.) manage the actual I/O.
/// </para>
/// <para>
/// <strong>Fault Tolerance:</strong> The handler silently ignores non-ACP messages on the
/// stdio stream continues reading with the next line. This prevents corrupted JSON or 
/// debug output from terminating the entire RPC connection. A consecutive error counter
/// tracks failures and throws an exception only if the configured maximum
/// (default: 10) is reached.
/// </para>
/// <para>
/// <strong>Message Boundaries:</strong> This implementation may buffer multiple complete
/// JSON-RPC messages when the underlying ACP transport yields multiple single-line payloads.
/// </para>
/// </remarks>
public sealed class AcpTransportMessageHandler : MessageHandlerBase
{
    private readonly int _sizeHint;
    private readonly IAcpTransport _transport;
    private readonly CancellationTokenSource _cts = new();
    private readonly ILogger<AcpTransportMessageHandler>? _logger;
    private readonly int _maxConsecutiveErrors;
    /// <summary>
    /// Holds payloads already split out of one transport message, so a single message carrying
    /// several JSON objects is returned across several ReadCoreAsync calls.
    /// </summary>
    private readonly Queue<string> _pendingPayloads = new();
    private int _consecutiveErrorCount;
    private int _parsedMessageCount;
    private int _ignoredCommentCountSinceLastMessage;
    private string? _lastIgnoredComment;
    private bool _sawNonCommentPayload;
    private string? _lastMalformedPayload;

    public override bool CanWrite => true;
    public override bool CanRead => true;

    /// <summary>
    /// Creates a new ACP transport message handler
    /// </summary>
    /// <param name="transport">The ACP transport to adapt</param>
    /// <param name="formatter">The JSON-RPC message formatter (typically SystemTextJsonFormatter)</param>
    /// <param name="sizeHint">Initial buffer size hint for read/write operations</param>
    /// <param name="logger">Optional logger for diagnostic messages</param>
    /// <param name="maxConsecutiveErrors">Maximum consecutive errors before throwing (default: 10)</param>
    public AcpTransportMessageHandler(
        IAcpTransport transport,
        IJsonRpcMessageFormatter formatter,
        int sizeHint = 4096,
        ILogger<AcpTransportMessageHandler>? logger = null,
        int maxConsecutiveErrors = 10)
        : base(formatter)
    {
        _transport = transport ?? throw new ArgumentNullException(nameof(transport));
        _sizeHint = sizeHint;
        _logger = logger;
        // Zero or negative values fall back to 10, so the threshold is always at least 1.
        _maxConsecutiveErrors = maxConsecutiveErrors > 0 ? maxConsecutiveErrors : 10;
    }

    /// <summary>
    /// Reads a single JSON-RPC message from the ACP transport with built-in fault tolerance
    /// </summary>
    /// <remarks>
    /// <para>
    /// This method reads lines from the ACP transport and attempts to parse them as
    /// JSON-RPC messages. The following edge cases are handled with fault tolerance:
    /// 1. Non-JSON content (debug output, logs, corrupted data) - silently skipped
    /// 2. Empty or whitespace-only lines - skipped
    /// 3. ACP transports may emit multiple complete messages back-to-back - each line is
    ///    treated as its own JSON-RPC message
    /// </para>
    /// <para>
    /// <strong>Silent Ignore Strategy:</strong> When a message fails to parse as valid
    /// JSON-RPC, the handler silently ignores it and continues reading with the next line.
    /// This prevents stdout logs or corrupted JSON from terminating the entire RPC connection.
    /// Only the configured maximum of consecutive failures will cause an exception.
    /// </para>
    /// <para>
    /// <strong>Error Classification:</strong> The handler classifies errors using
    /// <see cref="ErrorClassifier"/> to help distinguish between:
    /// - Likely debug output or logs (PossibleDebugOutput)
    /// - Malformed JSON (InvalidJson)
    /// - Valid JSON but invalid RPC message structure (InvalidMessage)
    /// </para>
    /// <para>
    /// <strong>Consecutive Error Threshold:</strong> After 10 consecutive errors, an exception
    /// is thrown to prevent infinite loops on genuinely corrupted connections. This preserves
    /// the original fail-fast behavior for legitimate protocol errors.
    /// </para>
    /// </remarks>
    /// <exception cref="InvalidOperationException">
    /// Thrown when the configured maximum of consecutive JSON-RPC errors occur,
    /// indicating a severely corrupted connection or non-JSON-RPC protocol mismatch.
    /// </exception>
    protected override async ValueTask<JsonRpcMessage?> ReadCoreAsync(CancellationToken cancellationToken)
    {
        // Loop invariant: each pass either returns a parsed message, consumes one pending payload,
        // or refills the queue from the transport.
        while (!cancellationToken.IsCancellationRequested)
        {
            // Keep reading until we have a complete single-line payload to deserialize.
            // An empty return from ReceiveMessagesAsync is odd but not fatal, so treat it
            // like transport EOF instead of blocking forever waiting for another enumerator turn.
            if (_pendingPayloads.Count == 0)
            {
                var receivedAnyPayload = false;

                // Only the first non-blank message is taken from the enumerator before breaking; a
                // fresh enumerator is requested on the next refill, so the transport must tolerate
                // being enumerated more than once.
                await foreach (var message in _transport.ReceiveMessagesAsync(cancellationToken))
                {
                    if (string.IsNullOrWhiteSpace(message))
                        continue;

                    receivedAnyPayload = true;

                    foreach (var payload in SplitIncomingPayloads(message))
                    {
                        _pendingPayloads.Enqueue(payload);
                    }

                    if (_pendingPayloads.Count > 0)
                    {
                        break;
                    }
                }

                // The queue is still empty here only if the enumerator finished. If it produced
                // text that split into nothing, the loop waits again; if it produced nothing at
                // all, that is treated as EOF.
                if (_pendingPayloads.Count == 0)
                {
                    if (receivedAnyPayload)
                    {
                        // Preserve legacy compatibility: a transport yielding an empty sequence is
                        // treated as a quiescent turn, and we continue waiting for the next one.
                        continue;
                    }

                    break;
                }
            }

            var rawMessage = _pendingPayloads.Dequeue();

            // Skip empty or whitespace-only lines
            if (string.IsNullOrWhiteSpace(rawMessage))
                continue;

            // Whole comment lines are dropped before sanitising so they are counted without
            // raising the error count.
            if (IsCommentLine(rawMessage))
            {
                TrackIgnoredComment(rawMessage.Trim());
                continue;
            }

            // Leading "//" lines inside a multi-line payload are stripped; only the text from the
            // first non-comment line onward is parsed.
            var sanitizedMessage = SanitizeIncomingMessage(rawMessage, out var ignoredComment);
            if (ignoredComment is not null)
            {
                TrackIgnoredComment(ignoredComment);
            }

            if (string.IsNullOrWhiteSpace(sanitizedMessage))
                continue;

            // Set before parsing so the end-of-stream report can tell "only comments were seen"
            // apart from "real payloads failed to parse".
            _sawNonCommentPayload = true;

            try
            {
                var sequence = new Sequence<byte>(ArrayPool<byte>.Shared) { MinimumSpanLength = _sizeHint };

                try
                {
                    // Convert ACP string to byte format
                    var bytes = Encoding.UTF8.GetBytes(sanitizedMessage);

                    // Write the sanitized ACP message content to sequence to form a complete line
                    sequence.Write(bytes);

                    // Deserialize the read bytes into JSON-RPC message
                    JsonRpcMessage message = Formatter.Deserialize(sequence);

                    // Additional validation: check for required JSON-RPC fields
                    if (message is JsonRpcRequest request && string.IsNullOrWhiteSpace(request.Method))
                    {
                        // A request with a blank method is treated as a parse failure, so it
                        // counts toward the consecutive error limit instead of reaching dispatch.
                        throw new JsonException("Invalid JSON-RPC request: Method field is required and cannot be empty.");
                    }

                    // Success - reset error counter and return message
                    if (_consecutiveErrorCount > 0)
                    {
                        _logger?.LogDebug("Resetting consecutive error counter after successful message parse. Previous count: {Count}", _consecutiveErrorCount);
                        // Only consecutive failures matter; any good message resets the count, so
                        // an occasional bad line never closes the connection.
                        _consecutiveErrorCount = 0;
                    }

                    if (_ignoredCommentCountSinceLastMessage > 0)
                    {
                        _logger?.LogDebug(
                            "Parsed ACP message after ignoring {Count} comment payload(s). LastIgnoredComment: {Comment}",
                            _ignoredCommentCountSinceLastMessage,
                            _lastIgnoredComment);
                        _ignoredCommentCountSinceLastMessage = 0;
                        _lastIgnoredComment = null;
                    }

                    _parsedMessageCount++;
                    return message;
                }
                finally
                {
                    // Dispose pooled buffers even when parsing or validation fails.
                    sequence.Dispose();
                }
            }
            catch (JsonException ex)
            {
                // Classify the error to help with debugging
                var errorType = ErrorClassifier.ClassifyError(rawMessage);
                _consecutiveErrorCount++;
                // Capped at 200 characters plus "..." so the end-of-stream exception stays
                // bounded; the log line below uses 100.
                _lastMalformedPayload = rawMessage.Length > 200 ? rawMessage[..200] + "..." : rawMessage;

                _logger?.Log(
                    errorType == ErrorType.InvalidMessage ? LogLevel.Warning : LogLevel.Debug,
                    "JSON parse error #{Count}/{Max}: {ErrorType}. Content: {Content}. Exception: {Message}",
                    _consecutiveErrorCount,
                    _maxConsecutiveErrors,
                    errorType,
                    rawMessage.Length > 100 ? rawMessage[..100] + "..." : rawMessage,
                    ex.Message);

                // Check if we've exceeded the consecutive error threshold
                if (_consecutiveErrorCount >= _maxConsecutiveErrors)
                {
                    _logger?.LogError(
                        "Consecutive error threshold ({Threshold}) exceeded. Throwing exception to terminate connection.",
                        _maxConsecutiveErrors);

                    // The exception carries the full raw payload, unlike the truncated log text.
                    throw new InvalidOperationException(
                        $"Maximum consecutive parsing errors ({_maxConsecutiveErrors}) exceeded. Last error: {rawMessage}",
                        ex);
                }

                // Don't return - continue processing next line
                // This allows stdout logs and other non-JSON content to be ignored
            }
        }

        // StreamJsonRpc requires non-null return for successful message, or null for EOF.
        // If the transport ended without any valid message, report why instead of a silent EOF.
        if (_parsedMessageCount == 0 && _sawNonCommentPayload && _consecutiveErrorCount > 0)
        {
            var message = string.IsNullOrWhiteSpace(_lastMalformedPayload)
                ? "ACP transport ended after malformed payloads before a valid JSON-RPC message was received."
                : $"ACP transport ended after malformed payloads before a valid JSON-RPC message was received. Last malformed payload: {_lastMalformedPayload}";

            _logger?.LogWarning("{Message}", message);
            throw new InvalidOperationException(message);
        }

        // A stream that held nothing but comments also raises an error instead of ending silently,
        // so a misconfigured agent is reported.
        if (_parsedMessageCount == 0 && !_sawNonCommentPayload && _ignoredCommentCountSinceLastMessage > 0)
        {
            var message = string.IsNullOrWhiteSpace(_lastIgnoredComment)
                ? "ACP transport ended after only ignorable comment payloads; no valid JSON-RPC message was received."
                : $"ACP transport ended after only ignorable comment payloads; no valid JSON-RPC message was received. Last ignored comment: {_lastIgnoredComment}";

            _logger?.LogWarning("{Message}", message);
            throw new InvalidOperationException(message);
        }

        return null;
    }

    /// <summary>
    /// Writes a single JSON-RPC message to the ACP transport as UTF-8 with size hint
    /// </summary>
    /// <remarks>
    /// <para>
    /// This method serializes the message to a buffer, then writes it to the ACP
    /// transport as a string. The ACP transport layer will handle the actual JSON
    /// serialization and transport-level framing.
    /// </para>
    /// </remarks>
    protected override async ValueTask WriteCoreAsync(JsonRpcMessage content, CancellationToken cancellationToken)
    {
        var buffer = new Sequence<byte>(ArrayPool<byte>.Shared) { MinimumSpanLength = _sizeHint };

        try
        {
            Formatter.Serialize(buffer, content);

            // Copies the whole serialized buffer into an array; the transport works on strings, so
            // each message is sent as one string and the transport does the framing.
            var message = Encoding.UTF8.GetString(buffer.AsReadOnlySequence.ToArray());
            // Checked after serializing and before the send, so a cancelled write never puts a
            // partial message on the transport.
            cancellationToken.ThrowIfCancellationRequested();

            await _transport.SendMessageAsync(message, cancellationToken);
        }
        finally
        {
            // Dispose pooled buffers even on cancellation or transport errors.
            buffer?.Dispose();
        }
    }

    /// <summary>
    /// ACP transport is stateless per message, no flusheing needed
    /// </summary>
    protected override ValueTask FlushAsync(CancellationToken cancellationToken)
    {
        // Nothing is buffered here, since every write goes straight to SendMessageAsync.
        return default;
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            _cts.Cancel();
            _cts.Dispose();
        }

        base.Dispose(disposing);
    }

    /// <summary>
    /// Drops blank and "//" lines only until the first other line; after that every line is kept,
    /// including blank ones. Returns null when nothing is left, and the dropped comments are joined
    /// with " | ".
    /// </summary>
    internal static string? SanitizeIncomingMessage(string? messageText, out string? ignoredComment)
    {
        ignoredComment = null;

        if (string.IsNullOrWhiteSpace(messageText))
            return null;

        using var reader = new StringReader(messageText);
        var outputLines = new List<string>();
        var ignoredComments = new List<string>();
        var hasStartedJson = false;

        while (reader.ReadLine() is { } line)
        {
            if (!hasStartedJson)
            {
                if (string.IsNullOrWhiteSpace(line))
                    continue;

                if (IsCommentLine(line))
                {
                    ignoredComments.Add(line.Trim());
                    continue;
                }

                hasStartedJson = true;
            }

            outputLines.Add(line);
        }

        if (ignoredComments.Count > 0)
        {
            ignoredComment = string.Join(" | ", ignoredComments);
        }

        return outputLines.Count == 0
            ? null
            : string.Join(Environment.NewLine, outputLines);
    }

    private static bool IsCommentLine(string line)
    {
        var trimmed = line.TrimStart();
        // Needs at least two characters, so a lone "/" is not a comment.
        return trimmed.Length > 1 && trimmed[0] == '/' && trimmed[1] == '/';
    }

    /// <summary>
    /// Splits text into top-level pieces: a "//" comment runs to the end of its line, a balanced
    /// {...} or [...] block is one piece even across line breaks, and anything else runs to the end
    /// of its line. For example "{\"a\":1}{\"b\":2}" yields two pieces.
    /// </summary>
    internal static IReadOnlyList<string> SplitIncomingPayloads(string messageText)
    {
        var payloads = new List<string>();

        if (string.IsNullOrWhiteSpace(messageText))
            return payloads;

        var source = messageText.AsSpan();
        var index = 0;

        while (index < source.Length)
        {
            while (index < source.Length && char.IsWhiteSpace(source[index]))
            {
                index++;
            }

            if (index >= source.Length)
                break;

            if (source[index] == '/'
                && index + 1 < source.Length
                && source[index + 1] == '/')
            {
                var commentEnd = index;
                while (commentEnd < source.Length
                    && source[commentEnd] is not '\n' and not '\r')
                {
                    commentEnd++;
                }

                payloads.Add(messageText[index..commentEnd]);
                index = commentEnd;
                continue;
            }

            // When a bracket block never closes, the code falls back to taking the rest of the
            // line, so the later parse fails and is counted as an error.
            if (TryReadJsonPayload(source, index, out var payloadEnd))
            {
                payloads.Add(messageText[index..payloadEnd]);
                index = payloadEnd;
                continue;
            }

            var lineEnd = index;
            while (lineEnd < source.Length
                && source[lineEnd] is not '\n' and not '\r')
            {
                lineEnd++;
            }

            payloads.Add(messageText[index..lineEnd]);
            index = lineEnd;
        }

        return payloads;
    }

    /// <summary>
    /// Finds where the bracket block starting at startIndex closes, skipping brackets inside quoted
    /// strings and escaped characters. Returns false when it never closes; payloadEnd is exclusive.
    /// </summary>
    private static bool TryReadJsonPayload(
        ReadOnlySpan<char> source,
        int startIndex,
        out int payloadEnd)
    {
        payloadEnd = startIndex;
        if (startIndex >= source.Length)
            return false;

        var opening = source[startIndex];
        if (opening is not '{' and not '[')
            return false;

        // Brace and bracket kinds are not matched against each other; only the combined depth is
        // tracked, which is enough to find the end.
        var depth = 0;
        var isInString = false;
        var isEscaped = false;

        for (var index = startIndex; index < source.Length; index++)
        {
            var current = source[index];

            if (isInString)
            {
                if (isEscaped)
                {
                    isEscaped = false;
                    continue;
                }

                if (current == '\\')
                {
                    isEscaped = true;
                    continue;
                }

                if (current == '"')
                {
                    isInString = false;
                }

                continue;
            }

            switch (current)
            {
                case '"':
                    isInString = true;
                    break;
                case '{':
                case '[':
                    depth++;
                    break;
                case '}':
                case ']':
                    depth--;
                    if (depth == 0)
                    {
                        payloadEnd = index + 1;
                        return true;
                    }
                    break;
            }
        }

        return false;
    }

    private void TrackIgnoredComment(string comment)
    {
        _ignoredCommentCountSinceLastMessage++;
        // Stores at most 200 characters plus "..." for the end-of-stream message.
        _lastIgnoredComment = comment.Length > 200
            ? $"{comment[..200]}..."
            : comment;

        _logger?.LogDebug(
            "Ignoring ACP comment/noise payload: {Comment}",
            _lastIgnoredComment);
    }
}

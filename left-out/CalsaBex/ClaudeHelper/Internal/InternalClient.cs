/*
 * Turns a query into a lazy stream of parsed messages. ProcessQueryAsync uses the caller's
 * transport or builds a subprocess transport from the prompt and options, connects it, then parses
 * each raw dictionary it receives. A message that fails to parse is logged, recorded through the
 * error logger when one is set, and skipped. The transport is disposed when enumeration ends,
 * including one the caller passed in.
 */
using System.Runtime.CompilerServices;
using Microsoft.Extensions.Logging;
using CalsaBex.ClaudeHelper.Exceptions;
using CalsaBex.ClaudeHelper.Internal.Transport;
using CalsaBex.ClaudeHelper.Types;
using CalsaBex.DebugData.Models;
using CalsaBex.DebugData.Services;
using System.Text.Json;

namespace CalsaBex.ClaudeHelper.Internal;

/// <summary>
/// Internal client implementation that handles the query logic.
/// </summary>
internal class InternalClient
{
    private readonly Microsoft.Extensions.Logging.ILogger? _logger;
    /// <summary>
    /// When null, parse failures reach only the diagnostic logger and nothing is recorded.
    /// </summary>
    private readonly IDeserializationErrorLogger? _errorLogger;

    /// <summary>
    /// Initializes a new instance of the <see cref="InternalClient"/> class.
    /// </summary>
    /// <param name="logger">Optional logger for diagnostic messages.</param>
    /// <param name="errorLogger">Optional logger for tracking deserialization errors.</param>
    public InternalClient(
        Microsoft.Extensions.Logging.ILogger? logger = null,
        IDeserializationErrorLogger? errorLogger = null)
    {
        _logger = logger;
        _errorLogger = errorLogger;
    }

    /// <summary>
    /// Process a query and return an async enumerable of messages.
    /// </summary>
    public async IAsyncEnumerable<IMessage> ProcessQueryAsync(
        object prompt,
        ClaudeCodeOptions options,
        ITransport? transport = null,
        [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        // Create and connect transport
        transport ??= new SubprocessCliTransport(prompt, options, logger: _logger, sessionId: options.SessionId, errorLogger: _errorLogger);

        // Disposal covers a supplied transport too, and runs when the stream finishes or the
        // consumer stops enumerating early.
        await using (transport)
        {
            await transport.ConnectAsync(cancellationToken);

            // Get message stream from transport
            await foreach (var data in transport.ReceiveMessagesAsync(cancellationToken))
            {
                // Declared outside the try because C# forbids yield return inside a try block that
                // has a catch clause.
                IMessage? parsedMessage;
                try
                {
                    parsedMessage = MessageParser.ParseMessage(data, _logger);
                }
                catch (MessageParseException ex)
                {
                    _logger?.LogWarning(ex,
                        "Failed to parse message, skipping. Error: {Message}",
                        ex.Message);

                    // 記錄到 DebugData.Sqlite
                    if (_errorLogger != null)
                    {
                        // 從字典中獲取原始 JSON
                        var jsonString = data.TryGetValue("raw", out var raw)
                            ? raw?.ToString()
                            : System.Text.Json.JsonSerializer.Serialize(data);

                        // Stores the "raw" entry's text when that key exists, so a raw value of
                        // {"type":"x"} is kept as-is; otherwise the whole dictionary is
                        // serialized. A null raw value becomes an empty string.
                        _errorLogger.LogMalformedText(
                            jsonString ?? string.Empty,
                            ErrorType.JsonParse,
                            new DeserializationErrorContext
                            {
                                Platform = "claude-cli",
                                RawJsonContent = jsonString ?? string.Empty,
                                SessionId = options.SessionId,
                                Context = $"InternalClient.ProcessQueryAsync | MessageParseException: {ex.Message}"
                            });
                    }

                    // Skipping instead of rethrowing keeps one bad message from ending the whole
                    // stream.
                    continue;
                }

                yield return parsedMessage;
            }
        }
    }
}

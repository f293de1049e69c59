/*
 * Stores payloads that failed deserialization in a debug store, but only when the Enabled option
 * is set. Each entry pairs a DebugMessage (raw content, platform, session, context) with an
 * ExceptionLog describing the failure, and both go to the repository together. The async methods
 * await the write and turn any failure into an error log entry. The synchronous variants check the
 * flag, start the matching async method on the thread pool and return without waiting. Malformed
 * non-JSON text gets a fixed exception type, and its classification is folded into the context
 * string.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using CalsaBex.DebugData.Entities;
using CalsaBex.DebugData.Models;
using ErrorType = CalsaBex.DebugData.Models.ErrorType;
using CalsaBex.DebugData.Options;
using CalsaBex.DebugData.Repositories;

namespace CalsaBex.DebugData.Services;

public class DeserializationErrorLogger : IDeserializationErrorLogger
{
    private readonly IDebugMessageRepository _repository;
    private readonly ILogger<DeserializationErrorLogger> _logger;
    private readonly DebugDatabaseOptions _options;

    /// <summary>
    /// Every public method checks this first and returns before touching the repository when it is
    /// false. The async methods leave a debug-level note, and the synchronous ones return silently.
    /// </summary>
    public bool IsEnabled => _options.Enabled;

    public DeserializationErrorLogger(
        IDebugMessageRepository repository,
        ILogger<DeserializationErrorLogger> logger,
        IOptions<DebugDatabaseOptions> options)
    {
        _repository = repository;
        _logger = logger;
        // Options are captured once, so changing Enabled at runtime has no effect until the
        // singleton is rebuilt.
        _options = options.Value;
    }

    public async Task LogExceptionAsync(Exception exception, DeserializationErrorContext context, CancellationToken cancellationToken = default)
    {
        if (!IsEnabled)
        {
            _logger.LogDebug("Deserialization error logging is disabled");
            return;
        }

        // Any failure while storing is logged and swallowed, so recording never throws into
        // message processing.
        try
        {
            // Every new entry starts with AttemptCount 1. Both records read DateTime.UtcNow
            // separately, so their timestamps can differ by a few ticks.
            var debugMessage = new DebugMessage
            {
                Platform = context.Platform,
                RawContent = context.RawJsonContent,
                SessionId = context.SessionId,
                Timestamp = DateTime.UtcNow,
                AttemptCount = 1,
                Context = context.Context
            };

            var exceptionLog = new ExceptionLog
            {
                ExceptionType = exception.GetType().FullName ?? exception.GetType().Name,
                Message = exception.Message,
                StackTrace = exception.StackTrace,
                InnerException = exception.InnerException?.Message,
                Timestamp = DateTime.UtcNow
            };

            // The message and its exception record are passed together in one call.
            var messageId = await _repository.AddAsync(debugMessage, exceptionLog, cancellationToken);

            _logger.LogInformation(
                "Logged deserialization error for platform {Platform}, MessageId: {MessageId}, Exception: {ExceptionType}",
                context.Platform, messageId, exceptionLog.ExceptionType);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to log deserialization error for platform {Platform}", context.Platform);
        }
    }

    public void LogException(Exception exception, DeserializationErrorContext context)
    {
        // The flag is checked here on the caller's thread, so a disabled logger never queues work,
        // and it is checked again inside LogExceptionAsync.
        if (!IsEnabled)
        {
            return;
        }

        // Fire-and-forget: the caller returns at once and the task is not observed, so any failure
        // only reaches the log here.
        Task.Run(async () =>
        {
            try
            {
                // No cancellation token is passed, so the background write cannot be cancelled by
                // the caller.
                await LogExceptionAsync(exception, context);
            }
            catch (Exception ex)
            {
                // LogExceptionAsync already catches its own failures, so this handler only sees
                // errors that escape that catch block.
                _logger.LogError(ex, "Background error logging failed");
            }
        });
    }

    public async Task LogMalformedTextAsync(string rawText, ErrorType errorType, DeserializationErrorContext context, CancellationToken cancellationToken = default)
    {
        if (!IsEnabled)
        {
            _logger.LogDebug("Malformed text error logging is disabled");
            return;
        }

        try
        {
            var debugMessage = new DebugMessage
            {
                Platform = context.Platform,
                RawContent = rawText,
                SessionId = context.SessionId,
                Timestamp = DateTime.UtcNow,
                AttemptCount = 1,
                Context = $"{context.Context ?? "Unknown"} | ErrorType: {errorType}"
            };

            // A fixed type name separates malformed-text entries from real exceptions. There is no
            // exception object, so the stack trace and inner exception stay null.
            var exceptionLog = new ExceptionLog
            {
                ExceptionType = "MalformedTextError",
                Message = $"Non-JSON text received, classified as {errorType}",
                StackTrace = null,
                InnerException = null,
                Timestamp = DateTime.UtcNow
            };

            var messageId = await _repository.AddAsync(debugMessage, exceptionLog, cancellationToken);

            _logger.LogInformation(
                "Logged malformed text error for platform {Platform}, ErrorType: {ErrorType}, MessageId: {MessageId}",
                context.Platform, errorType, messageId);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to log malformed text error for platform {Platform}", context.Platform);
        }
    }

    public void LogMalformedText(string rawText, ErrorType errorType, DeserializationErrorContext context)
    {
        if (!IsEnabled)
        {
            return;
        }

        // Same background pattern as LogException: returns immediately and failures are only
        // logged.
        Task.Run(async () =>
        {
            try
            {
                // As in LogException, no cancellation token is passed, so this write runs to
                // completion regardless of the caller.
                await LogMalformedTextAsync(rawText, errorType, context);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Background malformed text error logging failed");
            }
        });
    }
}

/*
 * Declares how deserialization failures are recorded: either a thrown exception, or raw text
 * paired with an ErrorType. Each form comes in async and synchronous versions, and all of them
 * take a DeserializationErrorContext. IsEnabled exposes a flag that callers can read.
 */
using CalsaBex.DebugData.Models;
using ErrorType = CalsaBex.DebugData.Models.ErrorType;

namespace CalsaBex.DebugData.Services;

public interface IDeserializationErrorLogger
{
    Task LogExceptionAsync(Exception exception, DeserializationErrorContext context, CancellationToken cancellationToken = default);
    void LogException(Exception exception, DeserializationErrorContext context);
    Task LogMalformedTextAsync(string rawText, ErrorType errorType, DeserializationErrorContext context, CancellationToken cancellationToken = default);
    void LogMalformedText(string rawText, ErrorType errorType, DeserializationErrorContext context);
    bool IsEnabled { get; }
}

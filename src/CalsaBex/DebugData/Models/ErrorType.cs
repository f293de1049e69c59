/*
 * Categories passed with malformed raw text to the deserialization error logger.
 */
namespace CalsaBex.DebugData.Models;

public enum ErrorType
{
    RateLimit,
    ServiceTier,
    Unknown,
}

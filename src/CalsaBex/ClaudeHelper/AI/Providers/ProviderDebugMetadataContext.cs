/*
 * Carries one run's session and fingerprint metadata and stamps it onto streaming chunks.
 * WithObservedSession returns a copy that records a newly observed session id or resume mode, and
 * Apply fills each metadata field of a chunk by passing the chunk's own value first and the
 * context's value second.
 */
using CalsaBex.ClaudeHelper.AI.Models;

namespace CalsaBex.ClaudeHelper.AI.Providers;

internal sealed record ProviderDebugMetadataContext(
    string? ProviderSessionId,
    string? RequestedProviderSessionId,
    string? SessionBindingKey,
    string? RuntimeFingerprint,
    string? PoolFingerprint,
    string? ResumeMode)
{
    public ProviderDebugMetadataContext WithObservedSession(string? providerSessionId, string? resumeMode = null)
    {
        // A null result from normalizing keeps the current value, so a later call without an id or
        // resume mode does not erase an earlier one.
        var normalizedProviderSessionId = ProviderDebugMetadataBuilder.NormalizeOptional(providerSessionId) ?? ProviderSessionId;
        var normalizedResumeMode = ProviderDebugMetadataBuilder.NormalizeOptional(resumeMode) ?? ResumeMode;
        // The with expression builds a new record and leaves this context unchanged.
        return this with
        {
            ProviderSessionId = normalizedProviderSessionId,
            ResumeMode = normalizedResumeMode
        };
    }

    public AIStreamingChunk Apply(AIStreamingChunk chunk, DateTime? eventTimestampUtc = null)
    {
        // The chunk's own EventTimestampUtc is always replaced, by the given timestamp or else the
        // current UTC time.
        return chunk with
        {
            ProviderSessionId = ProviderDebugMetadataBuilder.FirstNonEmpty(chunk.ProviderSessionId, ProviderSessionId),
            RequestedProviderSessionId = ProviderDebugMetadataBuilder.FirstNonEmpty(
                chunk.RequestedProviderSessionId,
                RequestedProviderSessionId),
            SessionBindingKey = ProviderDebugMetadataBuilder.FirstNonEmpty(chunk.SessionBindingKey, SessionBindingKey),
            RuntimeFingerprint = ProviderDebugMetadataBuilder.FirstNonEmpty(chunk.RuntimeFingerprint, RuntimeFingerprint),
            PoolFingerprint = ProviderDebugMetadataBuilder.FirstNonEmpty(chunk.PoolFingerprint, PoolFingerprint),
            ResumeMode = ProviderDebugMetadataBuilder.FirstNonEmpty(chunk.ResumeMode, ResumeMode),
            EventTimestampUtc = eventTimestampUtc ?? DateTime.UtcNow
        };
    }
}

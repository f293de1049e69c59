/*
 * Immutable records carrying the descriptive fields of an AI request or an agent execution, plus
 * one request's token counts; the optional project, agent and user fields default to null.
 */
namespace CalsaBex.Telemetry;

public sealed record AITelemetryContext(
    string Provider,
    string Model,
    string Operation,
    string? ProjectId = null,
    string? AgentName = null,
    string? UserId = null);

public sealed record AgentTelemetryContext(
    string AgentName,
    string Operation,
    string? ProjectId = null,
    string? UserId = null);

public sealed record TokenTelemetryUsage(
    int PromptTokens,
    int CachedPromptTokens,
    int CompletionTokens,
    int CachedCompletionTokens)
{
    /// <summary>
    /// Cached counts are not added, so 100 prompt and 40 completion tokens give 140 whatever the
    /// cached values are.
    /// </summary>
    public int TotalTokens => PromptTokens + CompletionTokens;
}

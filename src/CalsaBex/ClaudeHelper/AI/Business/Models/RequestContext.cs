using CalsaBex.Models;

namespace CalsaBex.ClaudeHelper.AI.Business.Models;

/// <summary>
/// Contextual information for AI requests from business logic.
/// </summary>
public record RequestContext(
    string? UserId = null,
    string? SessionId = null,
    string? ProjectId = null,
    string? TraceId = null,
    Dictionary<string, string>? Metadata = null
);

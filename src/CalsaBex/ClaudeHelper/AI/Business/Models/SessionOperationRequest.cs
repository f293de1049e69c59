namespace CalsaBex.ClaudeHelper.AI.Business.Models;

/// <summary>
/// Represents a session operation request (continue, revise, finalize).
/// </summary>
public record SessionOperationRequest(
    string SessionId,
    string Prompt,
    string Operation,
    string? LanguagePreference = null
);

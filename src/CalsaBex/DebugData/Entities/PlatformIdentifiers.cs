/*
 * Holds the platform identifier strings used as values for the Platform column. ClaudeCode is the
 * same value that DebugMessage.Platform defaults to.
 */
namespace CalsaBex.DebugData.Entities;

public static class PlatformIdentifiers
{
    public const string ClaudeCode = "claude-code";
    public const string Codebuddy = "codebuddy";
    public const string OpenAI = "openai";
    public const string OpenCode = "opencode";
    public const string GitHubCopilot = "github-copilot";
    public const string Hermes = "hermes";
    public const string Qoder = "qoder";
    public const string Kiro = "kiro";
    public const string Kimi = "kimi";
    public const string Gemini = "gemini";
}

/*
 * Lowercase platform identifier strings. Some multi-word names use a hyphen, as in "claude-code"
 * and "github-copilot", while "opencode" and "deepagents" are written as single words.
 */
namespace CalsaBex.Models;

/// <summary>
/// 平台标识常量
/// </summary>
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
    public const string DeepAgents = "deepagents";
    public const string Pi = "pi";
    public const string Omp = "omp";
    public const string Junie = "junie";
    public const string Dsh = "dsh";
}

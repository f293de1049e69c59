/*
 * Lowercase string keys, one per agent CLI, for the frontend config's interactive control
 * settings; being const, each value is copied into calling code at compile time, so a change needs
 * callers rebuilt.
 */
using System.Text.Json.Serialization;

namespace CalsaBex.Application.Contracts.Dto;

public static class FrontendConfigAgentCliInteractiveControlKeys
{
    public const string Claude = "claude";
    public const string Pi = "pi";
    public const string Omp = "omp";
    public const string Reasonix = "reasonix";
    public const string Codex = "codex";
    public const string OpenCode = "opencode";
    public const string Copilot = "copilot";
}

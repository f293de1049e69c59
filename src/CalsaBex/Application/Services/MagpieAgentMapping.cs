/*
 * Maps executor ids to agent identities using a fixed table of seven entries. Lookups trim the id
 * and ignore case. Resolve wraps the outcome so callers test IsSupported instead of checking for
 * null, while HasVerifiedLaunchMapping answers by provider type instead of by id.
 */
using CalsaBex.Models;

namespace CalsaBex.Application.Services;

public sealed record MagpieAgentIdentity(
    string ExecutorId,
    string MagpieAgentId,
    AIProviderType ProviderType,
    string? SelectorPrefix);

public sealed record MagpieExecutorResolution(
    string RequestedExecutorId,
    MagpieAgentIdentity? Identity)
{
    public bool IsSupported => Identity is not null;
}

public static class MagpieAgentMapping
{
    private static readonly IReadOnlyList<MagpieAgentIdentity> Identities =
    [
        new("claude-code", "claude", AIProviderType.ClaudeCodeCli, null),
        new("codex", "codex", AIProviderType.CodexCli, null),
        new("copilot", "copilot", AIProviderType.GitHubCopilot, null),
        new("opencode", "opencode", AIProviderType.OpenCodeCli, null),
        new("gemini", "gemini", AIProviderType.GeminiCli, null),
        new("pi", "pi", AIProviderType.PiCli, null),
        new("omp", "omp", AIProviderType.OmpCli, "magpie/"),
    ];

    /// <summary>
    /// ToDictionary throws on duplicate keys when the type initializes, so executor ids in the
    /// table must stay unique even ignoring case.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, MagpieAgentIdentity> ByExecutorId =
        Identities.ToDictionary(identity => identity.ExecutorId, StringComparer.OrdinalIgnoreCase);

    public static bool HasVerifiedLaunchMapping(AIProviderType providerType)
    {
        return Identities.Any(identity => identity.ProviderType == providerType);
    }

    /// <summary>
    /// Keeps the table's order and casing.
    /// </summary>
    public static IReadOnlyList<string> SupportedExecutorIds { get; } = Identities
        .Select(identity => identity.ExecutorId)
        .ToList();

    public static MagpieExecutorResolution Resolve(string? executorId)
    {
        // Null or whitespace becomes the empty string, which skips the lookup and yields an
        // unsupported result. For example, " Codex " trims to "Codex", matches the "codex" entry,
        // and keeps "Codex" as RequestedExecutorId.
        var normalized = executorId?.Trim() ?? string.Empty;
        return normalized.Length > 0 && ByExecutorId.TryGetValue(normalized, out var identity)
            ? new MagpieExecutorResolution(normalized, identity)
            : new MagpieExecutorResolution(normalized, null);
    }
}

/*
 * Supplies the fixed list of descriptors that CliDiscoveryService consumes; each entry probes its
 * version with a single --version argument set.
 */
namespace TallaTia.Libs.Core.Discovery;

/// <summary>The agent CLIs the libraries know, with the executable names each installs.</summary>
public static class CliInstallRegistry
{
    /// <summary>
    /// One shared argument set, so the probe runs each executable at most once.
    /// </summary>
    private static readonly IReadOnlyList<IReadOnlyList<string>> VersionFlag = [["--version"]];

    public static IReadOnlyList<CliInstallDescriptor> Descriptors { get; } =
    [
        new("ClaudeCode", ["claude"], VersionFlag,
            [new CliInstallStrategy(CliInstallKind.Npm, "npm", ["install", "-g", "@anthropic-ai/claude-code"])]),
        Plain("Codex", "codex"),
        Plain("Copilot", "copilot"),
        Plain("Codebuddy", "codebuddy"),
        Plain("OpenCode", "opencode"),
        Plain("Hermes", "hermes"),
        Plain("QoderCLI", "qoder"),
        Plain("Kiro", "kiro-cli"),
        Plain("Kimi", "kimi"),
        Plain("Gemini", "gemini"),
        Plain("DeepAgents", "deepagents"),
        Plain("Pi", "pi"),
        Plain("Omp", "omp"),
        Plain("Junie", "junie"),
        Plain("Dsh", "dsh"),
    ];

    /// <summary>
    /// Builds a descriptor with one executable name, the shared --version set and no install
    /// strategies; only the first entry carries an npm global install.
    /// </summary>
    private static CliInstallDescriptor Plain(string providerName, string executable) =>
        new(providerName, [executable], VersionFlag, []);
}

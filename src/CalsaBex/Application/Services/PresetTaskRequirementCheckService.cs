/*
 * Checks a preset's requirements against this machine and returns one pass or fail item per
 * requirement. CheckAsync resolves the runtime environment once, passes that same snapshot to
 * Check for each requirement, and ANDs the results. Check gathers the requirement's names and
 * dispatches on its type: executable lookup for "cli", provider-name matching plus CLI location
 * for "agent", and a SKILL.md search under the configured skill folders for "skills". Passed and
 * Failed build the items, and a failure also repeats its message as a single coded diagnostic.
 */
using CalsaBex.ClaudeHelper.Utils;
using CalsaBex.Models;
using Microsoft.Extensions.Options;
using TallaTia.Libs.Core.Discovery;
using TallaTia.Libs.Core.Environment;

namespace CalsaBex.Application.Services;

/// <summary>
/// Checks a preset's requirements on this machine, in the runtime environment that agent runs get.
/// A "cli" requirement passes when one of its names is an executable on PATH, an "agent"
/// requirement when the CLI of one of its agents is installed, and a "skills" requirement when
/// every named skill has a folder with a SKILL.md in one of the skill folders. Other types fail as
/// unknown.
/// </summary>
public sealed class PresetTaskRequirementCheckService : IPresetTaskRequirementCheckService
{
    /// <summary>
    /// Resolves the environment variables that agent runs get, so executables are looked up on that
    /// PATH rather than on this process's PATH.
    /// </summary>
    private readonly IRuntimeEnvironmentResolver _runtimeEnvironmentResolver;
    private readonly CliExecutableResolver _executableResolver;
    /// <summary>
    /// Read through Value on every skill lookup, not copied once in the constructor.
    /// </summary>
    private readonly IOptions<PresetTaskRequirementCheckOptions> _options;
    private readonly AgentCliLocator _agentCliLocator;

    /// <summary>
    /// The agent CLI locator is optional; without it the shared AgentCliLocator.Default is used.
    /// </summary>
    public PresetTaskRequirementCheckService(
        IRuntimeEnvironmentResolver runtimeEnvironmentResolver,
        CliExecutableResolver executableResolver,
        IOptions<PresetTaskRequirementCheckOptions> options,
        AgentCliLocator? agentCliLocator = null)
    {
        _runtimeEnvironmentResolver = runtimeEnvironmentResolver;
        _executableResolver = executableResolver;
        _options = options;
        _agentCliLocator = agentCliLocator ?? AgentCliLocator.Default;
    }

    public async Task<PresetTaskRequirementCheckResult> CheckAsync(
        PresetTaskDefinition definition,
        CancellationToken cancellationToken = default)
    {
        // A null definition throws before the environment is resolved.
        ArgumentNullException.ThrowIfNull(definition);
        var resolved = await _runtimeEnvironmentResolver.ResolveAsync(cancellationToken);
        // Copied into a dictionary with nullable string values to fit the environment parameter of
        // Check and of the resolvers it calls.
        var environment = resolved.ToDictionary(pair => pair.Key, pair => (string?)pair.Value);
        var items = definition.Requirements
            .Select(requirement => Check(requirement, environment))
            .ToList();
        // All over an empty list is true, so a preset with no requirements reports AllPassed with
        // no items.
        return new PresetTaskRequirementCheckResult(definition.Id, items.All(item => item.Passed), items);
    }

    private PresetTaskRequirementCheckItem Check(
        PresetTaskRequirementDefinition requirement,
        IReadOnlyDictionary<string, string?> environment)
    {
        // The Names list wins; Name is only a fallback when Names holds no non-blank entry. For
        // example, Names [" git ", ""] gives ["git"] and Name is ignored.
        var names = requirement.Names.Where(name => !string.IsNullOrWhiteSpace(name)).Select(name => name.Trim()).ToList();
        if (names.Count == 0 && !string.IsNullOrWhiteSpace(requirement.Name))
        {
            names.Add(requirement.Name.Trim());
        }

        // The type is trimmed and lowercased before matching, so " CLI " and "cli" are treated the
        // same. A case constant can only match if it is itself lowercase and trimmed.
        switch (requirement.Type.Trim().ToLowerInvariant())
        {
            case PresetTaskRequirementTypes.Cli:
                // Passes if any one name is found; with no names at all, Any is false and the
                // requirement fails as cli-missing.
                return names.Any(name => _executableResolver.IsExecutableAvailable(name, environment))
                    ? Passed(requirement, $"Found {string.Join(" or ", names)} on PATH.")
                    : Failed(requirement, "cli-missing", $"None of {string.Join(", ", names)} was found on PATH.");
            case PresetTaskRequirementTypes.Agent:
                // Names that map to no provider type, kept to choose between the two failure codes
                // below.
                var unknown = names.Where(name => ResolveProviderType(name) is null).ToList();
                // A name passes only if it maps to a provider type and the locator finds that
                // provider's executable in the resolved environment; null is passed as the
                // locator's second argument.
                if (names.Any(name => ResolveProviderType(name) is { } providerType
                        && _agentCliLocator.ResolveExecutablePath(providerType, null, environment) is not null))
                {
                    return Passed(requirement, $"An agent CLI of {string.Join(", ", names)} is installed.");
                }

                // agent-unknown only when every name is unknown and there is at least one. For
                // example, ["foo", "bar"] with neither known gives agent-unknown, and ["foo", "x"]
                // with x known but not installed gives agent-missing. An empty name list also
                // gives agent-missing.
                return unknown.Count == names.Count && names.Count > 0
                    ? Failed(requirement, "agent-unknown", $"{string.Join(", ", unknown)} names no known agent CLI.")
                    : Failed(requirement, "agent-missing", $"No agent CLI of {string.Join(", ", names)} is installed.");
            case PresetTaskRequirementTypes.Skills:
                // Every named skill must be installed. With no names, nothing is missing and the
                // requirement passes.
                var missing = names.Where(name => !IsSkillInstalled(name)).ToList();
                return missing.Count == 0
                    ? Passed(requirement, $"Skills {string.Join(", ", names)} are installed.")
                    : Failed(requirement, "skills-missing", $"Skills not installed: {string.Join(", ", missing)}.");
            // The message quotes the type as written, before trimming or lowercasing.
            default:
                return Failed(requirement, "requirement-type-unknown", $"Requirement type '{requirement.Type}' is not known.");
        }
    }

    private bool IsSkillInstalled(string skillName)
    {
        // The home folder is read again on every call.
        var home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        // Blank entries are skipped. A "~/" prefix is stripped and the rest is joined to home, so
        // "~/.claude/skills" with skill "pdf" checks home/.claude/skills/pdf/SKILL.md. Any other
        // entry is also joined to home, and Path.Combine returns an absolute entry unchanged. Only
        // the file's existence is tested.
        return _options.Value.SkillDirectories
            .Where(directory => !string.IsNullOrWhiteSpace(directory))
            .Select(directory => directory.StartsWith("~/", StringComparison.Ordinal) ? Path.Combine(home, directory[2..]) : Path.Combine(home, directory))
            .Any(directory => File.Exists(Path.Combine(directory, skillName, "SKILL.md")));
    }

    /// <summary>
    /// Matches names such as "claude-code", "ClaudeCode" or "ClaudeCodeCli" to the provider type,
    /// ignoring case, separators and a trailing "cli".
    /// </summary>
    internal static AIProviderType? ResolveProviderType(string name)
    {
        // Keeps letters and digits only and lowercases them, so "Claude-Code CLI" becomes
        // "claudecodecli".
        var key = Normalize(name);
        // Members are tried in enum order, and the first match is returned.
        foreach (var providerType in Enum.GetValues<AIProviderType>())
        {
            var candidate = Normalize(providerType.ToString());
            // A member name that normalizes to "xcli" matches both "x-cli" and "x", because the
            // trailing "cli" may be dropped from the candidate. The input itself is never
            // stripped.
            if (candidate == key || (candidate.EndsWith("cli", StringComparison.Ordinal) && candidate[..^3] == key))
            {
                return providerType;
            }
        }

        // No member matched, so the name counts as unknown for an agent requirement.
        return null;

        // char.IsLetterOrDigit also keeps non-ASCII letters and digits.
        static string Normalize(string value) => new(value.Where(char.IsLetterOrDigit).Select(char.ToLowerInvariant).ToArray());
    }

    /// <summary>
    /// The item reports requirement.Name even when the checked names came from the Names list. A
    /// passed item carries no diagnostics.
    /// </summary>
    private static PresetTaskRequirementCheckItem Passed(PresetTaskRequirementDefinition requirement, string message)
        => new(requirement.Type, requirement.Name, true, message, []);

    /// <summary>
    /// The failure message is stored twice: as the item message and as its single diagnostic with
    /// the given code.
    /// </summary>
    private static PresetTaskRequirementCheckItem Failed(PresetTaskRequirementDefinition requirement, string code, string message)
        => new(requirement.Type, requirement.Name, false, message, [new PresetTaskRequirementCheckDiagnostic(code, message)]);
}

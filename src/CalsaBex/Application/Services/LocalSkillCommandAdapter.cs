/*
 * Builds an inventory of the agent CLIs' global skills and removes a skill through the skills CLI.
 * For each configured agent folder, it scans the folder and merges the hits by full path, so a
 * folder reached from several agents becomes one entry that lists each of those agents. It then
 * attaches the managed-install record read from that folder and sorts the entries by name.
 * Uninstall resolves the runtime environment, runs the CLI with the configured timeout and output
 * cap, and turns a start failure, a timeout or the exit code into a result.
 */
using Microsoft.Extensions.Options;
using TallaTia.Libs.Core.Environment;
using TallaTia.Libs.Skills.Discovery;

namespace CalsaBex.Application.Services;

/// <summary>
/// Lists the skills installed globally for the agent CLIs (one entry per skill folder, with the
/// agents whose folder holds it and the backend's managed-install record) and removes a global
/// skill through the skills CLI.
/// </summary>
public sealed class LocalSkillCommandAdapter : ILocalSkillCommandAdapter
{
    /// <summary>
    /// This scope label is stamped on every inventory entry that this adapter lists.
    /// </summary>
    private const string GlobalScope = "global";

    private readonly ISkillFolderScanner _skillFolderScanner;
    private readonly ILocalSkillManagedInstallMetadataStore _metadataStore;
    private readonly IManagedSkillsCommandRunner _commandRunner;
    private readonly IRuntimeEnvironmentResolver _runtimeEnvironmentResolver;
    private readonly IOptions<LocalSkillCommandAdapterOptions> _options;

    public LocalSkillCommandAdapter(
        ISkillFolderScanner skillFolderScanner,
        ILocalSkillManagedInstallMetadataStore metadataStore,
        IManagedSkillsCommandRunner commandRunner,
        IRuntimeEnvironmentResolver runtimeEnvironmentResolver,
        IOptions<LocalSkillCommandAdapterOptions> options)
    {
        _skillFolderScanner = skillFolderScanner;
        _metadataStore = metadataStore;
        _commandRunner = commandRunner;
        _runtimeEnvironmentResolver = runtimeEnvironmentResolver;
        _options = options;
    }

    public Task<IReadOnlyList<LocalSkillInventoryEntry>> ListGlobalSkillsAsync(CancellationToken cancellationToken = default)
    {
        var home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        // A skill folder reached from several agent folders (a shared link target) is one entry.
        var byPath = new Dictionary<string, (DiscoveredSkill Skill, List<string> Agents)>(StringComparer.Ordinal);
        // Agents are visited in ordinal key order, so each entry's Agents list comes out in the
        // same order on every run.
        foreach (var (agent, directory) in _options.Value.GlobalSkillDirectories.OrderBy(pair => pair.Key, StringComparer.Ordinal))
        {
            cancellationToken.ThrowIfCancellationRequested();
            // "~/.claude/skills" becomes <home>/.claude/skills, and a plain relative folder is
            // also joined to the home folder. Path.Combine returns an absolute configured folder
            // unchanged.
            var root = directory.StartsWith("~/", StringComparison.Ordinal) ? Path.Combine(home, directory[2..]) : Path.Combine(home, directory);
            var scan = _skillFolderScanner.Scan(root, cancellationToken);
            // A folder that fails to scan, for example because it is missing, is skipped, and the
            // rest of the listing still comes back.
            if (!scan.Succeeded)
            {
                continue;
            }

            foreach (var skill in scan.Skills)
            {
                // The key is the full path compared ordinally, so the same folder written with
                // different letter case counts as two entries.
                var key = Path.GetFullPath(skill.Path);
                if (!byPath.TryGetValue(key, out var entry))
                {
                    // The first agent to reach a folder supplies the slug and path kept for that
                    // entry. Later agents only add their names.
                    entry = (skill, []);
                    byPath[key] = entry;
                }

                entry.Agents.Add(agent);
            }
        }

        // The managed-install record is read once per merged entry. A folder without a valid
        // record gets null.
        IReadOnlyList<LocalSkillInventoryEntry> inventory = byPath.Values
            .Select(entry => new LocalSkillInventoryEntry(
                entry.Skill.Slug,
                GlobalScope,
                entry.Skill.Path,
                entry.Agents,
                _metadataStore.TryRead(entry.Skill.Path)))
            .OrderBy(entry => entry.Name, StringComparer.OrdinalIgnoreCase)
            .ToList();
        // All the work is synchronous, and the list is only wrapped in a finished Task.
        return Task.FromResult(inventory);
    }

    public async Task<LocalSkillUninstallCommandResult> UninstallGlobalSkillAsync(string skillName, CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(skillName);
        var environment = await _runtimeEnvironmentResolver.ResolveAsync(cancellationToken);
        var options = _options.Value;
        // The name is trimmed before it is passed as the CLI argument. A blank name has already
        // thrown.
        var execution = await _commandRunner.ExecuteAsync(
            new ManagedSkillsCommandExecutionRequest(
                ["remove", skillName.Trim(), "-g", "-y"],
                environment,
                options.CommandTimeout,
                options.MaxCapturedOutputCharacters),
            cancellationToken);
        // Checks run in order: a process that never started, then a timeout, then the exit code.
        // Only exit code 0 counts as success, and the CLI's diagnostics become the message either
        // way.
        if (!execution.Started)
        {
            return new LocalSkillUninstallCommandResult(false, execution.StartErrorMessage);
        }

        if (execution.TimedOut)
        {
            return new LocalSkillUninstallCommandResult(false, $"The skills CLI did not finish within {options.CommandTimeout}.");
        }

        return new LocalSkillUninstallCommandResult(execution.ExitCode == 0, execution.Diagnostics);
    }
}

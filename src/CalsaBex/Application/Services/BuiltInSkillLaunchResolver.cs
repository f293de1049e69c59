using CalsaBex.ClaudeHelper.AI.BuiltInSkills;
using CalsaBex.Models;
using Microsoft.Extensions.Logging;

namespace CalsaBex.Application.Services;

/// <summary>
/// Works out which skills one agent CLI run starts with: the built-in skills that are on globally, unless the hero's
/// own toggles say otherwise, and the ready, enabled skills of the user skill bases. Each provider gets the folder
/// shape it reads: Pi an omp plugin folder, Claude Code a plugin overlay for the user skills, the other CLIs plain
/// skill folders.
/// </summary>
public sealed class BuiltInSkillLaunchResolver : IBuiltInSkillLaunchResolver
{
    private const string EnabledState = "enabled";
    private const string DisabledState = "disabled";

    private readonly IBuiltInSkillCatalog _catalog;
    private readonly IBuiltInSkillAvailabilityStore _availabilityStore;
    private readonly IHeroBuiltInSkillSettings _heroSettings;
    private readonly IBuiltInSkillLaunchFolderStager _launchFolderStager;
    private readonly IBuiltInSkillPreparedPluginFolder _preparedPluginFolder;
    private readonly IUserSkillBaseService _userSkillBaseService;
    private readonly IUserSkillOverlayFolder _userSkillOverlayFolder;
    private readonly ILogger<BuiltInSkillLaunchResolver> _logger;

    public BuiltInSkillLaunchResolver(
        IBuiltInSkillCatalog catalog,
        IBuiltInSkillAvailabilityStore availabilityStore,
        IHeroBuiltInSkillSettings heroSettings,
        IBuiltInSkillLaunchFolderStager launchFolderStager,
        IBuiltInSkillPreparedPluginFolder preparedPluginFolder,
        IUserSkillBaseService userSkillBaseService,
        IUserSkillOverlayFolder userSkillOverlayFolder,
        ILogger<BuiltInSkillLaunchResolver> logger)
    {
        _catalog = catalog;
        _availabilityStore = availabilityStore;
        _heroSettings = heroSettings;
        _launchFolderStager = launchFolderStager;
        _preparedPluginFolder = preparedPluginFolder;
        _userSkillBaseService = userSkillBaseService;
        _userSkillOverlayFolder = userSkillOverlayFolder;
        _logger = logger;
    }

    public BuiltInSkillLaunchMaterial Resolve(AIProviderType providerType, string heroId)
    {
        // This starts as None so that a failure while staging built-in skills still lets the user
        // skills be attached below.
        var material = BuiltInSkillLaunchMaterial.None;
        try
        {
            material = ResolveBuiltIn(providerType, heroId);
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException or InvalidOperationException)
        {
            // A run still starts without its built-in skills when they cannot be staged.
            _logger.LogWarning(exception, "Built-in skills could not be prepared for {ProviderType}; the run starts without them.", providerType);
        }

        try
        {
            // User skills are attached to whatever built-in result came back, including None.
            return material with { UserSkills = ResolveUserSkills(providerType) };
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException or InvalidOperationException)
        {
            // The built-in material is still returned when only the user skills fail.
            _logger.LogWarning(exception, "User skills could not be prepared for {ProviderType}; the run starts without them.", providerType);
            return material;
        }
    }

    private BuiltInSkillLaunchMaterial ResolveBuiltIn(AIProviderType providerType, string heroId)
    {
        var globalStates = _availabilityStore.LoadEntries();
        var heroStates = _heroSettings.Get(heroId);
        // Skills whose folder is missing are dropped. The fingerprint is the content hash, else
        // the version, else the slug.
        var skills = _catalog.GetSkills()
            .Where(skill => IsEnabled(skill.Slug, globalStates, heroStates) && Directory.Exists(skill.Path))
            .Select(skill => new LaunchSkill(skill.Slug, skill.Path, skill.ContentHash ?? skill.Version ?? skill.Slug))
            .ToList();
        if (skills.Count == 0)
        {
            return BuiltInSkillLaunchMaterial.None;
        }

        // Pi is checked before IsSupported, so it always gets the prepared plugin folder.
        if (providerType == AIProviderType.PiCli)
        {
            var pluginRoot = _preparedPluginFolder.Prepare(skills);
            return new BuiltInSkillLaunchMaterial(
                pluginRoot,
                skills.Select(skill => Path.Combine(pluginRoot, BuiltInSkillPreparedPluginFolder.SkillsDirectoryName, Path.GetFileName(skill.Path))).ToList());
        }

        if (!BuiltInSkillLaunchSupport.IsSupported(providerType))
        {
            return BuiltInSkillLaunchMaterial.None;
        }

        // Skills are staged under one launch root and keep their folder names there.
        var launchRoot = _launchFolderStager.Stage(skills, _catalog.RootPath);
        return new BuiltInSkillLaunchMaterial(
            launchRoot,
            skills.Select(skill => Path.Combine(launchRoot, Path.GetFileName(skill.Path))).ToList());
    }

    private UserSkillLaunchMaterial? ResolveUserSkills(AIProviderType providerType)
    {
        // With no ready user skill the result is null, not an empty material.
        var ready = _userSkillBaseService.GetReadySkills();
        if (ready.Count == 0)
        {
            return null;
        }

        var skills = ready.Select(skill => new LaunchSkill(skill.Slug, skill.SkillPath, skill.Fingerprint)).ToList();
        // Claude Code and Pi read user skills from an overlay. Paths come from the skills Prepare
        // returns, keyed by slug rather than folder name.
        if (providerType is AIProviderType.ClaudeCodeCli or AIProviderType.PiCli)
        {
            var layout = providerType == AIProviderType.PiCli ? UserSkillOverlayLayout.OmpPlugin : UserSkillOverlayLayout.ClaudePlugin;
            var overlay = _userSkillOverlayFolder.Prepare(skills, layout, providerType.ToString());
            return new UserSkillLaunchMaterial(
                overlay.FolderPath,
                overlay.Skills.Select(skill => Path.Combine(overlay.FolderPath, UserSkillOverlayFolder.SkillsDirectoryName, skill.Slug)).ToList());
        }

        // Other providers get the original skill folders and no overlay folder.
        return new UserSkillLaunchMaterial(null, skills.Select(skill => skill.Path).ToList());
    }

    /// <summary>The hero's own "enabled"/"disabled" wins; otherwise the global flag, where a missing entry means on.</summary>
    private static bool IsEnabled(
        string slug,
        IReadOnlyDictionary<string, bool> globalStates,
        IReadOnlyDictionary<string, string> heroStates)
    {
        // Only the exact lowercase values count. Any other hero value, such as "Enabled", falls
        // back to the global flag.
        if (heroStates.TryGetValue(slug, out var heroState))
        {
            if (string.Equals(heroState, EnabledState, StringComparison.Ordinal))
            {
                return true;
            }

            if (string.Equals(heroState, DisabledState, StringComparison.Ordinal))
            {
                return false;
            }
        }

        // A slug missing from the global entries counts as enabled.
        return !globalStates.TryGetValue(slug, out var enabled) || enabled;
    }
}

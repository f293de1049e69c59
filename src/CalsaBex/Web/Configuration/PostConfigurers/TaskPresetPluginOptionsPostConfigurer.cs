/*
 * Fills in a default set of task preset directories when the host has configured none, so preset
 * loading has somewhere to look. PostConfigure runs after normal options binding and leaves any
 * configured list untouched. Otherwise it reads the save layout from configuration, which places
 * the two community directories under the active save data root. It then sets six groups and logs
 * them through LogConfiguredPresetGroups.
 */
using System.Linq;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Logging;
using CalsaBex.Application.Services;

namespace CalsaBex.Web.Configuration.PostConfigurers;

/// <summary>
/// Applies active save-folder roots to workspace-scoped CalreroTask preset groups.
/// </summary>
/// <param name="configuration">Configuration root.</param>
/// <param name="logger">Logger.</param>
public sealed class TaskPresetPluginOptionsPostConfigurer(
    IConfiguration configuration,
    ILogger<TaskPresetPluginOptionsPostConfigurer> logger)
    : IPostConfigureOptions<TaskPresetPluginOptions>
{
    private IConfiguration _configuration = configuration;
    private readonly ILogger<TaskPresetPluginOptionsPostConfigurer> _logger = logger;

    /// <summary>
    /// Populates v5 workspace preset roots when the host does not configure explicit groups.
    /// </summary>
    /// <param name="name">Option name.</param>
    /// <param name="options">Options instance.</param>
    public void PostConfigure(string name, TaskPresetPluginOptions options)
    {
        ArgumentNullException.ThrowIfNull(options);
        // Any configured group suppresses all six defaults, because the lists are never merged; a
        // host that sets one group must list every directory it wants.
        if (options.PresetGroups.Count > 0)
        {
            return;
        }

        // Only the two community groups depend on this layout; the other four keep fixed relative
        // paths.
        var layout = SaveLayoutResolver.Resolve(_configuration);
        // Every default group is Optional, and only community-disabled sets IncludeInCatalog to
        // false, so presets in the disabled folder stay out of the catalog.
        options.PresetGroups =
            [
                new TaskPresetPluginGroupOptions
                {
                    GroupId = "hagitask-packaged",
                    DirectoryPath = "./hagitask/presets",
                    SourceKind = "hagitask",
                    Optional = true
                },
                new TaskPresetPluginGroupOptions
                {
                    GroupId = "hagitask-workspace",
                    DirectoryPath = "../../../hagitask/presets",
                    SourceKind = "hagitask",
                    Optional = true
                },
                new TaskPresetPluginGroupOptions
                {
                    GroupId = "community",
                    DirectoryPath = Path.Combine(
                        layout.ActiveSaveDataRootPath,
                        "hagitask/community",
                        "active"),
                    SourceKind = "community",
                    Optional = true
                },
                new TaskPresetPluginGroupOptions
                {
                    GroupId = "community-disabled",
                    DirectoryPath = Path.Combine(
                        layout.ActiveSaveDataRootPath,
                        "hagitask/community",
                        "disabled"),
                    SourceKind = "community",
                    Optional = true,
                    IncludeInCatalog = false
                },
                new TaskPresetPluginGroupOptions
                {
                    GroupId = "bundled",
                    DirectoryPath = "./plugins/task-presets",
                    SourceKind = "bundled",
                    Optional = true
                },
                new TaskPresetPluginGroupOptions
                {
                    GroupId = "backend-built-in",
                    DirectoryPath = "./Resources/BuiltInCalreroTasks",
                    SourceKind = "hagitask",
                    Optional = true
                }
            ];

        LogConfiguredPresetGroups(options);
    }

    private void LogConfiguredPresetGroups(TaskPresetPluginOptions options)
    {
        // Writes each group as id:path:kind joined by commas, e.g.
        // bundled:./plugins/task-presets:bundled, so the log shows the exact paths chosen.
        _logger.LogInformation(
            "Configured default task preset groups: {PresetGroups}",
            string.Join(", ", options.PresetGroups.Select(
                static group => $"{group.GroupId}:{group.DirectoryPath}:{group.SourceKind}")));
    }
}

/*
 * Starts the web backend: it assembles a layered YAML configuration, appends in-memory vault
 * directory descriptors derived from that configuration, registers the ABP module under Autofac,
 * replaces logging with a Serilog pipeline, then builds, initializes and runs the app. RunAsync
 * calls the helpers in a fixed order: configuration sources, the optional builder hook, runtime
 * vault descriptors, ABP registration and then Serilog, so each step reads the configuration
 * assembled before it. Vault descriptors are added as entries under
 * SystemManagedVaults:AdditionalDirectories at the next free numeric index, and the logs entry is
 * computed after the task-options entries so its index follows theirs. In containers logs go to
 * the console; elsewhere they go to hourly, size-rolled files under the resolved logs directory,
 * with a second Information-level copy in Production. Exceptions from startup or run are written
 * to a console-only bootstrap logger and rethrown.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Serilog;
using Serilog.Configuration;
using Serilog.Events;
using Serilog.Formatting.Compact;
using Serilog.Sinks.SystemConsole.Themes;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp.Modularity;
using CalsaBex.Application.Services;
using CalsaBex.Web.Startup;
using System.Text;
using Microsoft.Extensions.FileProviders;

namespace CalsaBex.Web.Hosting;

/// <summary>
/// Shared CalsaBex.Web backend host bootstrap for Pipeline, Container, and Desktop.
/// Preserves the existing ABP + Autofac + Serilog + YAML hosting pipeline.
/// </summary>
public static class CalsaBexWebHostBootstrap
{
    private const string DefaultLogFileName = "app.log";
    private const string NoticeLogsDirectoryName = "notice";
    private const string SerilogSectionName = "Serilog";
    private const string FileRollingSectionName = "FileRolling";
    /// <summary>
    /// Read through a separate pre-pass configuration, because its value decides how every YAML
    /// source is added; a missing value means false.
    /// </summary>
    private const string EnableConfigurationReloadOnChangeKey = "CalsaBexWebHost:EnableConfigurationReloadOnChange";
    private const string FileSizeLimitBytesKey = "FileSizeLimitBytes";
    private const string RetainedDataLimitBytesKey = "RetainedDataLimitBytes";
    /// <summary>
    /// With these defaults of 1,048,576 bytes per file and 10,485,760 bytes retained, the derived
    /// retained file count is 10.
    /// </summary>
    private const long DefaultFileSizeLimitBytes = 1_048_576;
    private const long DefaultRetainedDataLimitBytes = 10_485_760;
    private const string FileOutputTemplate =
        "{Timestamp:yyyy-MM-dd HH:mm:ss.fff} [{Level:u1}] {Message}{NewLine}{Exception}";
    /// <summary>
    /// Prefixed to the normalized group id to form each task-options vault id, so group "My Group"
    /// yields hagitask-options-my-group.
    /// </summary>
    private const string CalreroTaskOptionsVaultIdPrefix = "hagitask-options-";
    private const string EfTransactionLogCategory = "Microsoft.EntityFrameworkCore.Database.Transaction";
    /// <summary>
    /// Together with EfTransactionLogCategory, identifies the Error events that
    /// IsRedundantTransactionError removes before any sink sees them.
    /// </summary>
    private const int EfTransactionErrorEventId = 20205;
    /// <summary>
    /// Every file sink flushes its buffered output to disk on this interval.
    /// </summary>
    private static readonly TimeSpan DefaultFlushToDiskInterval = TimeSpan.FromSeconds(1);
    /// <summary>
    /// Configuration paths read by the vault descriptor builders; generated keys take the form
    /// path:index:field.
    /// </summary>
    private static readonly string TaskPresetGroupsConfigurationPath = "TaskPresetPlugins:PresetGroups";
    private static readonly string AdditionalDirectoriesConfigurationPath = "SystemManagedVaults:AdditionalDirectories";

    public static async Task RunAsync<TModule>(
        string[] args,
        Func<string[], WebApplicationOptions?>? createOptions = null,
        Action<WebApplicationBuilder>? configureBuilder = null)
        where TModule : AbpModule
    {
        // Kept local to this method and never assigned to Log.Logger; it only reports an exception
        // from the try block, including one raised before Serilog is configured.
        var bootstrapLogger = new LoggerConfiguration()
            .MinimumLevel.Debug()
            .WriteTo.Console(outputTemplate: "[{Timestamp:HH:mm:ss} {Level:u3}] {Message:lj}{NewLine}{Exception}")
            .CreateLogger();

        // Applied before the builder exists; the result is held and only logged after Build, once
        // an ILogger can be resolved.
        var powerThrottlingOptOutResult = WindowsPowerThrottlingOptOut.Apply();

        try
        {
            // A caller may build options from the args or return null, in which case defaults
            // carrying just the args are used.
            var options = createOptions?.Invoke(args) ?? new WebApplicationOptions { Args = args };
            var builder = WebApplication.CreateBuilder(options);

            // Configure YAML configuration sources (single source of truth)
            ConfigureYamlConfiguration(builder);

            // Pipeline post-build env var override (optional secondary hook)
            configureBuilder?.Invoke(builder);

            // Build runtime vault refresh state from YAML-backed configuration before the ABP host is finalized.
            ConfigureRuntimeSystemManagedVaults(
                builder.Configuration,
                !EnvironmentDetector.IsContainerEnvironment(),
                AppContext.BaseDirectory);

            // Desktop mode: wire Autofac + ABP only. Do NOT hand off to Desktop satellite's host builder.
            builder.Host.UseAutofac();

            // Replace ABP's default configuration with complete YAML-backed configuration
            await builder.Services.AddApplicationAsync<TModule>(
                options => options.Services.ReplaceConfiguration(builder.Configuration));

            // Configure Serilog after ABP has registered modules (and removed default logging providers)
            ConfigureSerilog(builder);

            // Build must follow AddApplicationAsync and ConfigureSerilog so the service provider
            // contains the modules and the Serilog provider used by the logger factory below.
            var app = builder.Build();
            LogPowerThrottlingOptOut(
                app.Services.GetRequiredService<ILoggerFactory>().CreateLogger("CalsaBexWebHostBootstrap"),
                powerThrottlingOptOutResult);

            // ABP modules are initialized before the server starts; RunAsync then runs until the
            // host shuts down.
            await app.InitializeApplicationAsync();
            await app.RunAsync();
        }
        catch (Exception ex)
        {
            // The exception is logged to the console and rethrown to the caller unchanged.
            bootstrapLogger.Fatal(ex, "Host terminated unexpectedly");
            throw;
        }
        finally
        {
            // Flushes and disposes the static logger set in ConfigureSerilog; it was registered
            // with dispose: false, so this is where its sinks close.
            Log.CloseAndFlush();
        }
    }

    /// <summary>
    /// Applied and NotApplicable log at Information; every other status logs a warning with the
    /// result's error code and startup carries on.
    /// </summary>
    internal static void LogPowerThrottlingOptOut(
        Microsoft.Extensions.Logging.ILogger logger,
        PowerThrottlingOptOutResult result)
    {
        ArgumentNullException.ThrowIfNull(logger);

        switch (result.Status)
        {
            case PowerThrottlingOptOutStatus.Applied:
                logger.LogInformation("Windows execution-speed throttling opt-out applied to the backend process.");
                break;
            case PowerThrottlingOptOutStatus.NotApplicable:
                logger.LogInformation("Windows execution-speed throttling opt-out is not applicable on this platform.");
                break;
            default:
                logger.LogWarning(
                    "Windows execution-speed throttling opt-out failed with error code {ErrorCode}. Startup continues.",
                    result.ErrorCode);
                break;
        }
    }

    /// <summary>
    /// Configure YAML configuration file sources following CalsaBex.Web single source of truth.
    /// Follows the pattern: appsettings.yml → appsettings.{Environment}.yml 
    ///                     → ../config/appsettings.yml → ../config/appsettings.{Environment}.yml → ../config/appsettings.Local.yml → env vars
    /// </summary>
    private static void ConfigureYamlConfiguration(WebApplicationBuilder builder)
    {
        // The config directory is a sibling of the output directory: output /app/bin resolves to
        // /app/config. Its existence is checked once and reused for both the pre-pass and the real
        // sources.
        var outputBasePath = AppContext.BaseDirectory;
        var configDirectory = Path.Combine(AppContext.BaseDirectory, "..", "config");
        var fullConfigPath = Path.GetFullPath(configDirectory);
        var hasConfigDir = Directory.Exists(fullConfigPath);

        // Resolve the actual value from config without triggering filesystem enumeration
        // (AddJsonFile may enumerate the subdirectory at build time causing UnauthorizedAccessException)
        var reloadOnChange = ResolveConfigurationReloadOnChange(
            builder.Environment.EnvironmentName,
            outputBasePath,
            fullConfigPath,
            hasConfigDir);

        // Remove default JSON sources to prevent enumerating ./config/ subdirectory
        RemoveDefaultJsonConfigurationSources(builder.Configuration);

        // Set base path to pre-defined root base directory to avoid inheriting parent config path
        // when the content root falls inside a config subdirectory (e.g., config/calsabex-web-runtime).
        builder.Configuration
            .SetBasePath(outputBasePath)
            .AddYamlFile("appsettings.yml", optional: false, reloadOnChange: reloadOnChange)
            .AddYamlFile($"appsettings.{builder.Environment.EnvironmentName}.yml", optional: true, reloadOnChange: reloadOnChange);

        // Only add PhysicalFileProvider for directories that exist to avoid
        // UnauthorizedAccessException during the DeveloperExceptionPage thread's probing
        if (hasConfigDir)
        {
            // Each file here is optional and read through a provider rooted at the config
            // directory; later sources override earlier ones, so Local beats the environment file,
            // which beats the base file, and all three beat the output-directory files.
            builder.Configuration
                .AddYamlFile(new PhysicalFileProvider(fullConfigPath), "appsettings.yml", optional: true, reloadOnChange: reloadOnChange)
                .AddYamlFile(new PhysicalFileProvider(fullConfigPath), $"appsettings.{builder.Environment.EnvironmentName}.yml", optional: true, reloadOnChange: reloadOnChange)
                .AddYamlFile(new PhysicalFileProvider(fullConfigPath), "appsettings.Local.yml", optional: true, reloadOnChange: reloadOnChange);
        }
        else
        {
            // Without a config directory, a Local file beside the binaries is still read, after
            // the two output-directory files.
            builder.Configuration
                .AddYamlFile("appsettings.Local.yml", optional: true, reloadOnChange: reloadOnChange);
        }

        // Added last among these sources, so environment variables override every YAML value.
        builder.Configuration.AddEnvironmentVariables();

        // Runs against the sources assembled so far, before the optional builder hook and the
        // runtime vault entries are added.
        CalsaBex.Application.SaveMigration.LegacySaveMigrationStartupTask.Run(builder.Configuration, null);
    }

    /// <summary>
    /// Resolves the EnableConfigurationReloadOnChange value from YAML/env-var config sources
    /// without triggering any filesystem enumeration that might fail on the config subdirectory.
    /// </summary>
    private static bool ResolveConfigurationReloadOnChange(
        string environmentName,
        string outputBasePath,
        string fullConfigPath,
        bool hasConfigDir)
    {
        // Mirrors the source chain of ConfigureYamlConfiguration with reloading off, because the
        // reload flag must be known before the real sources are added; this configuration is built
        // only to read that one key. The base appsettings.yml is required here as well, so a
        // missing file stops startup at this point.
        var builder = new ConfigurationBuilder()
            .SetBasePath(outputBasePath)
            .AddYamlFile("appsettings.yml", optional: false, reloadOnChange: false)
            .AddYamlFile($"appsettings.{environmentName}.yml", optional: true, reloadOnChange: false);

        if (hasConfigDir)
        {
            builder
                .AddYamlFile(new PhysicalFileProvider(fullConfigPath), "appsettings.yml", optional: true, reloadOnChange: false)
                .AddYamlFile(new PhysicalFileProvider(fullConfigPath), $"appsettings.{environmentName}.yml", optional: true, reloadOnChange: false)
                .AddYamlFile(new PhysicalFileProvider(fullConfigPath), "appsettings.Local.yml", optional: true, reloadOnChange: false);
        }
        else
        {
            builder.AddYamlFile("appsettings.Local.yml", optional: true, reloadOnChange: false);
        }

        builder.AddEnvironmentVariables();

        // A missing value gives false; a value that cannot convert to bool makes GetValue throw.
        return builder.Build().GetValue<bool>(EnableConfigurationReloadOnChangeKey, defaultValue: false);
    }

    /// <summary>
    /// Removes all JsonConfigurationSource instances from the configuration manager's source list
    /// to prevent the framework from probing/enumerating the ./config/ subdirectory through
    /// the default json files. YAML files provide the single source of truth following the
    /// 5-level precedence chain: appsettings.yml → appsettings.{Env}.yml → ../config/appsettings.yml
    /// → ../config/appsettings.{Env}.yml → ../config/appsettings.Local.yml → env vars.
    /// </summary>
    private static void RemoveDefaultJsonConfigurationSources(ConfigurationManager configuration)
    {
        // Walks backwards so RemoveAt does not shift indices still to be visited; non-JSON sources
        // keep their order.
        for (var i = configuration.Sources.Count - 1; i >= 0; i--)
        {
            if (configuration.Sources[i] is Microsoft.Extensions.Configuration.Json.JsonConfigurationSource)
            {
                configuration.Sources.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// Task-options entries are added first, and the logs entry is then computed from the updated
    /// configuration, so its index follows theirs. The logs entry is only added when file sinks are
    /// used, which RunAsync passes as true outside containers.
    /// </summary>
    internal static void ConfigureRuntimeSystemManagedVaults(
        ConfigurationManager configuration,
        bool usesNonContainerFileSinks,
        string baseDirectory)
    {
        ArgumentNullException.ThrowIfNull(configuration);

        var calreroTaskDescriptors = BuildRuntimeCalreroTaskOptionsVaultDescriptors(configuration, baseDirectory);
        if (calreroTaskDescriptors.Count > 0)
        {
            configuration.AddInMemoryCollection(calreroTaskDescriptors);
        }

        if (!usesNonContainerFileSinks)
        {
            return;
        }

        // Resolved the same way ConfigureSerilog finds the file-sink directory, so the vault
        // points at where the logs are written.
        var logsDirectory = GetLogsDirectory(configuration, baseDirectory);
        var descriptors = BuildRuntimeLogsVaultDescriptor(configuration, logsDirectory);
        if (descriptors.Count == 0)
        {
            return;
        }

        configuration.AddInMemoryCollection(descriptors);
    }

    internal static IReadOnlyDictionary<string, string> BuildRuntimeCalreroTaskOptionsVaultDescriptors(
        IConfiguration configuration,
        string baseDirectory)
    {
        ArgumentNullException.ThrowIfNull(configuration);

        var existingAdditionalDirectories = configuration
            .GetSection(AdditionalDirectoriesConfigurationPath)
            .GetChildren()
            .ToList();
        // Existing ids are compared trimmed and case-insensitively; generated ids are added to
        // this same set in the loop below.
        var existingIds = new HashSet<string>(
            existingAdditionalDirectories
                .Select(section => section["Id"]?.Trim())
                .Where(id => !string.IsNullOrWhiteSpace(id))!,
            StringComparer.OrdinalIgnoreCase);

        var nextAdditionalDirectoryIndex = GetNextAdditionalDirectoryIndex(existingAdditionalDirectories);
        var runtimeDescriptors = new Dictionary<string, string>();
        // Groups keep configuration-child order; string fields are trimmed and left null when
        // missing, and a missing IncludeInCatalog counts as true.
        var presetGroupDescriptors = configuration
            .GetSection(TaskPresetGroupsConfigurationPath)
            .GetChildren()
            .Select(section => new RuntimeTaskPresetGroupDescriptor(
                Key: section.Key,
                GroupId: section["GroupId"]?.Trim(),
                DirectoryPath: section["DirectoryPath"]?.Trim(),
                SourceKind: section["SourceKind"]?.Trim(),
                IncludeInCatalog: section.GetValue<bool?>("IncludeInCatalog") ?? true))
            .ToList();

        if (presetGroupDescriptors.Count == 0)
        {
            // With no configured groups, a single community group is synthesized under the active
            // save data root; if that directory does not exist, nothing is injected.
            var communityRoot = Path.Combine(
                SaveLayoutResolver.Resolve(configuration, null).ActiveSaveDataRootPath,
                "hagitask/community",
                "active");

            if (!Directory.Exists(communityRoot))
            {
                return runtimeDescriptors;
            }

            presetGroupDescriptors.Add(new RuntimeTaskPresetGroupDescriptor(
                Key: "community",
                GroupId: "community",
                DirectoryPath: communityRoot,
                SourceKind: "community",
                IncludeInCatalog: true));
        }

        // Each group passes a chain of filters that log or silently skip it; only groups that pass
        // all of them use up an index.
        foreach (var presetGroup in presetGroupDescriptors)
        {
            if (!presetGroup.IncludeInCatalog)
            {
                continue;
            }

            var trimmedSourceKind = presetGroup.SourceKind;
            // Only source kinds hagitask and community qualify, compared case-insensitively; a
            // null SourceKind matches neither and is skipped without a warning.
            if (!string.Equals(trimmedSourceKind, "hagitask", StringComparison.OrdinalIgnoreCase)
                && !string.Equals(trimmedSourceKind, "community", StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            var trimmedGroupId = presetGroup.GroupId;
            if (string.IsNullOrWhiteSpace(trimmedGroupId))
            {
                Log.Warning(
                    "Skipped TaskPresetPlugins:PresetGroups:{GroupKey} descriptor injection because GroupId is missing.",
                    presetGroup.Key);
                continue;
            }

            // The hagitask-packaged group of kind hagitask is skipped silently.
            if (string.Equals(trimmedGroupId, "hagitask-packaged", StringComparison.OrdinalIgnoreCase)
                && string.Equals(trimmedSourceKind, "hagitask", StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            var trimmedDirectoryPath = presetGroup.DirectoryPath;
            if (string.IsNullOrWhiteSpace(trimmedDirectoryPath))
            {
                Log.Warning(
                    "Skipped TaskPresetPlugins:PresetGroups:{GroupId} descriptor injection because DirectoryPath is missing.",
                    trimmedGroupId);
                continue;
            }

            // Relative paths are rejected rather than resolved against the working directory.
            if (!Path.IsPathRooted(trimmedDirectoryPath))
            {
                Log.Warning(
                    "Skipped TaskPresetPlugins:PresetGroups:{GroupId} descriptor injection because DirectoryPath '{DirectoryPath}' is not absolute.",
                    trimmedGroupId,
                    trimmedDirectoryPath);
                continue;
            }

            if (!TryNormalizeCalreroTaskOptionsGroupId(trimmedGroupId, out var normalizedGroupId))
            {
                Log.Warning(
                    "Skipped TaskPresetPlugins:PresetGroups:{GroupId} descriptor injection because GroupId normalization failed.",
                    trimmedGroupId);
                continue;
            }

            var vaultId = $"{CalreroTaskOptionsVaultIdPrefix}{normalizedGroupId}";
            // Add returns false for an id already configured or already generated in this loop;
            // groups "My Group" and "my_group" both become hagitask-options-my-group, so only the
            // first is kept.
            if (!existingIds.Add(vaultId))
            {
                Log.Warning(
                    "Skipped TaskPresetPlugins:PresetGroups:{GroupId} descriptor injection because descriptor id '{DescriptorId}' already exists in {SectionPath}.",
                    trimmedGroupId,
                    vaultId,
                    AdditionalDirectoriesConfigurationPath);
                continue;
            }

            // Each accepted group writes Id, Name and PhysicalPath under one new index: with
            // existing entries 0 and 1, the first group uses 2 and the next uses 3.
            runtimeDescriptors[$"{AdditionalDirectoriesConfigurationPath}:{nextAdditionalDirectoryIndex}:Id"] = vaultId;
            runtimeDescriptors[$"{AdditionalDirectoriesConfigurationPath}:{nextAdditionalDirectoryIndex}:Name"] = $"CalreroTask Options ({trimmedGroupId})";
            runtimeDescriptors[$"{AdditionalDirectoriesConfigurationPath}:{nextAdditionalDirectoryIndex}:PhysicalPath"] = Path.GetFullPath(trimmedDirectoryPath);
            nextAdditionalDirectoryIndex++;
        }

        return runtimeDescriptors;
    }

    /// <summary>
    /// Returns an empty dictionary when an entry with id hagilogs already exists, compared trimmed
    /// and case-insensitively, so a configured logs vault is left as it is; otherwise returns the
    /// three keys for a new entry at the next free index.
    /// </summary>
    internal static IReadOnlyDictionary<string, string> BuildRuntimeLogsVaultDescriptor(
        IConfiguration configuration,
        string logsDirectory)
    {
        ArgumentNullException.ThrowIfNull(configuration);

        var existingAdditionalDirectories = configuration
            .GetSection(AdditionalDirectoriesConfigurationPath)
            .GetChildren()
            .ToList();

        if (existingAdditionalDirectories.Any(section =>
                string.Equals(section["Id"]?.Trim(), "hagilogs", StringComparison.OrdinalIgnoreCase)))
        {
            return new Dictionary<string, string>();
        }

        var nextAdditionalDirectoryIndex = GetNextAdditionalDirectoryIndex(existingAdditionalDirectories);
        var normalizedLogsDirectory = Path.GetFullPath(logsDirectory);

        return new Dictionary<string, string>
        {
            [$"{AdditionalDirectoriesConfigurationPath}:{nextAdditionalDirectoryIndex}:Id"] = "hagilogs",
            [$"{AdditionalDirectoriesConfigurationPath}:{nextAdditionalDirectoryIndex}:Name"] = "Application Logs",
            [$"{AdditionalDirectoriesConfigurationPath}:{nextAdditionalDirectoryIndex}:PhysicalPath"] = normalizedLogsDirectory,
        };
    }

    /// <summary>
    /// Runs inside the AddLogging callback: default providers are cleared, settings are read from
    /// the Serilog configuration section and redundant transaction errors are filtered before any
    /// sink is added.
    /// </summary>
    private static void ConfigureSerilog(WebApplicationBuilder builder)
    {
        builder.Services.AddLogging(loggingBuilder =>
        {
            loggingBuilder.ClearProviders();

            var loggerConfig = new LoggerConfiguration()
                .ReadFrom.Configuration(builder.Configuration)
                .Filter.ByExcluding(IsRedundantTransactionError);

            // Container/Pipeline runtimes keep stdout JSON. Desktop mode is always non-container.
            var isContainer = EnvironmentDetector.IsContainerEnvironment();
            var invalidJsonFormatRequested = false;
            // In containers, TALLATIA_LOG_FORMAT picks compact JSON or themed plain text on
            // stdout; when HasInvalidLogFormatValue flags the value, plain text is used and a
            // warning follows once the logger exists.
            if (isContainer)
            {
                var logFormat = Environment.GetEnvironmentVariable("TALLATIA_LOG_FORMAT");
                if (LogFormatConfiguration.ShouldUseJsonFormat(logFormat))
                {
                    loggerConfig.WriteTo.Async(x => x.Console(new CompactJsonFormatter()));
                }
                else
                {
                    loggerConfig.WriteTo.Async(
                        x => x.Console(
                            restrictedToMinimumLevel: LogEventLevel.Verbose,
                            outputTemplate: "{Timestamp:HH:mm:ss} [{Level:u1}] {Message:lj}{NewLine}{Exception}",
                            theme: AnsiConsoleTheme.Code));

                    if (LogFormatConfiguration.HasInvalidLogFormatValue(logFormat))
                    {
                        invalidJsonFormatRequested = true;
                    }
                }
            }
            else
            {
                // Outside containers a console sink is added only in Development, while file sinks
                // are always added, with notice logs enabled only in Production.
                var logsDirectory = GetLogsDirectory(builder.Configuration, AppContext.BaseDirectory);
                var fileRollingOptions = ResolveFileRollingOptions(builder.Configuration);

                if (builder.Environment.IsDevelopment())
                {
                    loggerConfig.WriteTo.Async(
                        x => x.Console(
                            restrictedToMinimumLevel: LogEventLevel.Verbose,
                            outputTemplate: "{Timestamp:HH:mm:ss} [{Level:u1}] {Message:lj}{NewLine}{Exception}",
                            theme: AnsiConsoleTheme.Code));
                }

                ConfigureNonContainerFileSinks(
                    loggerConfig,
                    logsDirectory,
                    builder.Environment.IsProduction(),
                    fileRollingOptions);
            }

            // Assigned to the static Log.Logger so Log calls elsewhere and Log.CloseAndFlush in
            // RunAsync use this logger; dispose: false leaves its disposal to that CloseAndFlush.
            Log.Logger = loggerConfig.CreateLogger();
            loggingBuilder.AddSerilog(Log.Logger, dispose: false);

            // Logged here rather than where the value was checked, because no logger existed at
            // that point.
            if (invalidJsonFormatRequested)
            {
                var logFormat = Environment.GetEnvironmentVariable("TALLATIA_LOG_FORMAT");
                Log.Warning(
                    "Invalid TALLATIA_LOG_FORMAT value '{LogFormat}'. Using default plain text format. Valid value: 'json'",
                    logFormat);
            }
        });
    }

    /// <summary>
    /// Returns true only for an Error event without an exception whose SourceContext scalar equals
    /// EfTransactionLogCategory and whose EventId structure has an Id of EfTransactionErrorEventId;
    /// any missing or differently shaped property returns false and the event is kept.
    /// </summary>
    internal static bool IsRedundantTransactionError(LogEvent logEvent)
    {
        ArgumentNullException.ThrowIfNull(logEvent);

        if (logEvent.Level != LogEventLevel.Error ||
            logEvent.Exception is not null ||
            !logEvent.Properties.TryGetValue("SourceContext", out var sourceContext) ||
            sourceContext is not ScalarValue { Value: string sourceContextValue } ||
            sourceContextValue != EfTransactionLogCategory ||
            !logEvent.Properties.TryGetValue("EventId", out var eventIdProperty) ||
            eventIdProperty is not StructureValue eventIdStructure)
        {
            return false;
        }

        return eventIdStructure.Properties.Any(property =>
            property?.Name == "Id" &&
            property.Value is ScalarValue { Value: int id } &&
            id == EfTransactionErrorEventId);
    }

    /// <summary>
    /// Used both for the file sinks and for the logs vault descriptor, so the two agree on the
    /// directory.
    /// </summary>
    internal static string GetLogsDirectory(IConfiguration configuration, string baseDirectory)
    {
        ArgumentNullException.ThrowIfNull(configuration);

        var runtimePaths = CalsaBex.Application.Contracts.Configuration.RuntimePathsOptions.ResolveConfiguredHome(configuration);
        return CalsaBex.Application.Contracts.Configuration.RuntimePathResolver.ResolveLogsRoot(runtimePaths, baseDirectory);
    }

    internal static string GetLegacyLogsDirectory(string baseDirectory)
    {
        return Path.Combine(baseDirectory, "logs");
    }

    internal static string GetNoticeLogsDirectory(string logsDirectory)
        => Path.Combine(logsDirectory, NoticeLogsDirectoryName);

    /// <summary>
    /// Returns one past the highest numeric key and ignores non-numeric keys, so keys 0, 1 and 3
    /// give 4. If no key is numeric it returns the section count: keys a and b give 2, and no
    /// sections give 0.
    /// </summary>
    internal static int GetNextAdditionalDirectoryIndex(IEnumerable<IConfigurationSection> sections)
    {
        var hasNumericSections = false;
        var highestIndex = -1;
        var fallbackIndex = 0;

        foreach (var section in sections)
        {
            fallbackIndex++;
            if (!int.TryParse(section.Key, out var parsedIndex))
            {
                continue;
            }

            hasNumericSections = true;
            highestIndex = Math.Max(highestIndex, parsedIndex);
        }

        if (!hasNumericSections)
        {
            return fallbackIndex;
        }

        return highestIndex + 1;
    }

    /// <summary>
    /// Lower-cases letters and digits, collapses each run of other characters into one hyphen and
    /// trims hyphens at both ends, so " My Group!! 2 " becomes my-group-2. Blank input, or input
    /// with no letters or digits such as "--!!", returns false with an empty result.
    /// </summary>
    internal static bool TryNormalizeCalreroTaskOptionsGroupId(string groupId, out string normalizedGroupId)
    {
        normalizedGroupId = string.Empty;
        if (string.IsNullOrWhiteSpace(groupId))
        {
            return false;
        }

        var normalized = new StringBuilder();
        var lastWasSeparator = false;

        foreach (var character in groupId.Trim())
        {
            if (char.IsLetterOrDigit(character))
            {
                normalized.Append(char.ToLowerInvariant(character));
                lastWasSeparator = false;
                continue;
            }

            if (!lastWasSeparator)
            {
                normalized.Append('-');
                lastWasSeparator = true;
            }
        }

        normalizedGroupId = normalized.ToString().Trim('-');
        return normalizedGroupId.Length > 0;
    }

    /// <summary>
    /// Rolling limits shared by both file sinks; RetainedFileCountLimit is derived from the other
    /// two and is not read from configuration.
    /// </summary>
    internal readonly record struct FileRollingOptions(
        long FileSizeLimitBytes,
        long RetainedDataLimitBytes,
        int RetainedFileCountLimit);

    /// <summary>
    /// Each limit is read from Serilog:FileRolling and falls back to its default when missing,
    /// unparsable or not positive, so the file size used as a divisor below is never zero.
    /// </summary>
    internal static FileRollingOptions ResolveFileRollingOptions(IConfiguration configuration)
    {
        ArgumentNullException.ThrowIfNull(configuration);

        var fileRollingSection = $"{SerilogSectionName}:{FileRollingSectionName}";
        var fileSizeLimitBytes = ParsePositiveInt64OrDefault(
            configuration[$"{fileRollingSection}:{FileSizeLimitBytesKey}"],
            DefaultFileSizeLimitBytes);
        var retainedDataLimitBytes = ParsePositiveInt64OrDefault(
            configuration[$"{fileRollingSection}:{RetainedDataLimitBytesKey}"],
            DefaultRetainedDataLimitBytes);

        return new FileRollingOptions(
            fileSizeLimitBytes,
            retainedDataLimitBytes,
            DeriveRetainedFileCountLimit(retainedDataLimitBytes, fileSizeLimitBytes));
    }

    /// <summary>
    /// Creates the directory, then adds a Verbose app.log sink; with notice logs enabled it also
    /// adds an Information-level app.log in a notice subdirectory. Both roll hourly and on size,
    /// keep the same file count, and run in shared mode so more than one process can write the same
    /// file.
    /// </summary>
    internal static void ConfigureNonContainerFileSinks(
        LoggerConfiguration configuration,
        string logsDirectory,
        bool enableNoticeLogs,
        FileRollingOptions fileRollingOptions)
    {
        ArgumentNullException.ThrowIfNull(configuration);

        EnsureLogDirectoryExists(logsDirectory);

        configuration.WriteTo.Async(
            x => x.File(
                Path.Combine(logsDirectory, DefaultLogFileName),
                restrictedToMinimumLevel: LogEventLevel.Verbose,
                outputTemplate: FileOutputTemplate,
                fileSizeLimitBytes: fileRollingOptions.FileSizeLimitBytes,
                shared: true,
                rollingInterval: RollingInterval.Hour,
                rollOnFileSizeLimit: true,
                retainedFileCountLimit: fileRollingOptions.RetainedFileCountLimit,
                flushToDiskInterval: DefaultFlushToDiskInterval));

        if (!enableNoticeLogs)
        {
            return;
        }

        var noticeLogsDirectory = GetNoticeLogsDirectory(logsDirectory);
        EnsureLogDirectoryExists(noticeLogsDirectory);
        configuration.WriteTo.Async(
            x => x.File(
                Path.Combine(noticeLogsDirectory, DefaultLogFileName),
                restrictedToMinimumLevel: LogEventLevel.Information,
                outputTemplate: FileOutputTemplate,
                fileSizeLimitBytes: fileRollingOptions.FileSizeLimitBytes,
                shared: true,
                rollingInterval: RollingInterval.Hour,
                rollOnFileSizeLimit: true,
                retainedFileCountLimit: fileRollingOptions.RetainedFileCountLimit,
                flushToDiskInterval: DefaultFlushToDiskInterval));
    }

    private static void EnsureLogDirectoryExists(string logsDirectory) =>
        Directory.CreateDirectory(logsDirectory);

    /// <summary>
    /// Inputs such as "", "abc", "0" or "-5" return the fallback; "2048" returns 2048.
    /// </summary>
    private static long ParsePositiveInt64OrDefault(string? value, long fallbackValue)
    {
        if (string.IsNullOrWhiteSpace(value)
            || !long.TryParse(value, out var parsedValue)
            || parsedValue <= 0)
        {
            return fallbackValue;
        }

        return parsedValue;
    }

    /// <summary>
    /// Rounds the division up: the defaults 10,485,760 / 1,048,576 give 10, while 10,000,000 /
    /// 3,000,000 gives 3 with a remainder, so 4. The result is clamped between 1 and int.MaxValue;
    /// ResolveFileRollingOptions passes only positive sizes, so the division never divides by zero.
    /// </summary>
    private static int DeriveRetainedFileCountLimit(long retainedDataLimitBytes, long fileSizeLimitBytes)
    {
        var quotient = retainedDataLimitBytes / fileSizeLimitBytes;
        var remainder = retainedDataLimitBytes % fileSizeLimitBytes;
        var count = quotient + (remainder == 0 ? 0 : 1);

        if (count < 1)
        {
            return 1;
        }

        if (count > int.MaxValue)
        {
            return int.MaxValue;
        }

        return (int)count;
    }

    /// <summary>
    /// One preset group entry with trimmed fields; Key is the configuration child key and is used
    /// only in the missing-GroupId warning.
    /// </summary>
    private readonly record struct RuntimeTaskPresetGroupDescriptor(
        string Key,
        string? GroupId,
        string? DirectoryPath,
        string? SourceKind,
        bool IncludeInCatalog);
}

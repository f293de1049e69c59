/*
 * Reads a project's MonoSpecs YAML config and maps it into a MonoSpecsConfig. TryParseAsync finds
 * the path, reads the file through a size-capped reader and hands the text to ParseYaml. ParseYaml
 * deserializes it into an untyped dictionary and pulls each field through helpers that try several
 * key spellings, snake_case and camelCase, and fall back to defaults. Metadata entries are read
 * separately from the raw text by MonoSpecsMetadataCodec and attached to the config and, by path,
 * to each repository. Read and parse failures return as a tuple with a warning; ValidateConfig is
 * a separate check on a parsed config.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CalsaBex.Application.MonoSpecs;
using Microsoft.Extensions.Logging;
using Volo.Abp.DependencyInjection;
using YamlDotNet.Serialization;

namespace CalsaBex.Models.MonoSpecs;

public class MonoSpecsConfigParser : ISingletonDependency
{
    private const string DefaultRepoDir = "repos";
    private const string DefaultVersion = "1.0";
    /// <summary>
    /// One MiB; a larger file is refused before reading, which TryParseAsync reports as a read
    /// failure.
    /// </summary>
    private const int MaxYamlFileSize = 1024 * 1024;

    private readonly ILogger<MonoSpecsConfigParser> _logger;
    private readonly IDeserializer _deserializer;

    public MonoSpecsConfigParser(ILogger<MonoSpecsConfigParser> logger)
    {
        _logger = logger;
        _deserializer = new DeserializerBuilder()
            .IgnoreUnmatchedProperties()
            .Build();
    }

    public async System.Threading.Tasks.Task<(bool Success, MonoSpecsConfig? Config, string? Warning)> TryParseAsync(string projectPath)
    {
        if (string.IsNullOrWhiteSpace(projectPath))
            return (false, null, "Project path cannot be empty");

        var configPath = MonoSpecsPaths.GetConfigPath(projectPath);

        // A missing file returns a null warning, so callers can tell "no config" apart from a
        // config that failed.
        if (!File.Exists(configPath))
            return (false, null, null);

        try
        {
            var content = await ReadFileSafelyAsync(configPath);
            if (content == null)
                return (false, null, "Failed to read configuration file");

            var config = ParseYaml(content);
            // The casts give both branches of the conditional the same named tuple type.
            return config == null
                ? ((bool Success, MonoSpecsConfig? Config, string? Warning))(false, null, "Failed to parse YAML content")
                : ((bool Success, MonoSpecsConfig? Config, string? Warning))(true, config, null);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to parse MonoSpecs config from {ProjectPath}", projectPath);
            return (false, null, $"Error reading configuration: {ex.Message}");
        }
    }

    private async System.Threading.Tasks.Task<string?> ReadFileSafelyAsync(string filePath)
    {
        try
        {
            var fileInfo = new FileInfo(filePath);
            // Any IO error, including the file vanishing after the existence check, becomes null
            // instead of propagating.
            if (fileInfo.Length > MaxYamlFileSize)
                return null;

            return await File.ReadAllTextAsync(filePath);
        }
        catch
        {
            return null;
        }
    }

    private MonoSpecsConfig? ParseYaml(string yamlContent)
    {
        try
        {
            // Nested mappings arrive as Dictionary<object, object> and sequences as List<object>,
            // which the helpers below test by type; an empty document yields null here.
            var configObject = _deserializer.Deserialize<Dictionary<object, object>>(yamlContent);
            if (configObject is null)
                return null;

            // Repository and config metadata come from a second read of the raw text; an exception
            // anywhere in this block, including from the codec, turns the whole result into null.
            return new MonoSpecsConfig
            {
                Version = GetStringValue(configObject, DefaultVersion, "version"),
                RepoDir = GetStringValue(configObject, DefaultRepoDir, "repo_dir", "repoDir"),
                CommitWhenArchive = GetBoolValue(configObject, false, "commit_when_archive", "commitWhenArchive"),
                Repositories = ParseRepositories(
                    configObject,
                    MonoSpecsMetadataCodec.ReadRepositoryEntries(yamlContent)),
                MetadataEntries = MonoSpecsMetadataCodec.ReadEntries(yamlContent)
            };
        }
        catch
        {
            return null;
        }
    }

    private static List<MonoSpecsRepositoryConfig>? ParseRepositories(
        Dictionary<object, object> configObject,
        IReadOnlyDictionary<string, System.Collections.Generic.List<MonoSpecsMetadataEntry>> repositoryEntries)
    {
        // Gives null, not an empty list, when the key is absent, is not a sequence, or no entry
        // survives the filtering below.
        if (!TryGetValue(configObject, out var repositoriesRaw, "repositories"))
            return null;

        if (repositoriesRaw is not List<object> repositoryList)
            return null;

        var repositories = new List<MonoSpecsRepositoryConfig>();

        foreach (var item in repositoryList)
        {
            // Entries that are not mappings, or whose path is missing or blank, are skipped
            // without any warning.
            if (item is not Dictionary<object, object> repositoryObject)
                continue;

            var path = GetStringValue(repositoryObject, string.Empty, "path");
            if (string.IsNullOrWhiteSpace(path))
                continue;

            repositories.Add(new MonoSpecsRepositoryConfig
            {
                Path = path,
                Url = GetStringValue(repositoryObject, string.Empty, "url"),
                Code = GetOptionalStringValue(repositoryObject, "code"),
                DisplayName = GetOptionalStringValue(repositoryObject, "displayName", "display_name"),
                Type = GetOptionalStringValue(repositoryObject, "type"),
                Icon = GetOptionalStringValue(repositoryObject, "icon"),
                Optional = GetBoolValue(repositoryObject, false, "optional"),
                Tags = GetStringListValue(repositoryObject, "tags"),
                Ui = ParseRepositoryUiConfig(repositoryObject),
                MetadataEntries = repositoryEntries.GetValueOrDefault(path)?.ToList() ?? []
            });
        }

        return repositories.Count > 0 ? repositories : null;
    }

    private static MonoSpecsRepositoryUiConfig? ParseRepositoryUiConfig(Dictionary<object, object> repositoryObject)
    {
        if (!TryGetValue(repositoryObject, out var uiRaw, "ui") ||
            uiRaw is not Dictionary<object, object> uiObject)
        {
            return null;
        }

        // The ui section is kept only when collapseToMore is present and reads as a boolean; a ui
        // mapping without it yields null.
        return TryGetNullableBoolValue(uiObject, out var collapseToMore, "collapseToMore", "collapse_to_more")
            ? new MonoSpecsRepositoryUiConfig
            {
                CollapseToMore = collapseToMore
            }
            : null;
    }

    private static string GetStringValue(Dictionary<object, object> config, string defaultValue, params string[] keys)
    {
        var value = GetOptionalStringValue(config, keys);
        // Blank values also fall back, so repo_dir set to spaces gives "repos".
        return string.IsNullOrWhiteSpace(value) ? defaultValue : value;
    }

    private static string? GetOptionalStringValue(Dictionary<object, object> config, params string[] keys)
    {
        if (!TryGetValue(config, out var raw, keys) || raw is null)
            return null;

        // A value of any other type, such as a nested mapping or a list, is treated as absent.
        if (raw is not string text)
            return null;

        text = text.Trim();
        return text.Length > 0 ? text : null;
    }

    private static bool GetBoolValue(Dictionary<object, object> config, bool defaultValue, params string[] keys)
    {
        // Example: optional: "yes" fails bool.TryParse, so the default false is used.
        return TryGetNullableBoolValue(config, out var value, keys) ? value ?? defaultValue : defaultValue;
    }

    private static List<string> GetStringListValue(Dictionary<object, object> config, params string[] keys)
    {
        if (!TryGetValue(config, out var raw, keys) || raw is null)
            return [];

        // A single string counts as a one-item list, so tags: web gives ["web"]; non-string list
        // items are dropped.
        if (raw is string single)
        {
            single = single.Trim();
            return single.Length > 0 ? [single] : [];
        }

        if (raw is not List<object> list)
            return [];

        return list.OfType<string>()
            .Select(item => item.Trim())
            .Where(item => item.Length > 0)
            .ToList();
    }

    private static bool TryGetValue(Dictionary<object, object> config, out object? value, params string[] keys)
    {
        // Keys are tried in the order given and the first one present wins, even when its value is
        // null or the wrong type, so later spellings are never consulted in that case.
        foreach (var key in keys)
        {
            if (config.TryGetValue(key, out value))
                return true;
        }

        value = null;
        return false;
    }

    private static bool TryGetNullableBoolValue(Dictionary<object, object> config, out bool? value, params string[] keys)
    {
        if (!TryGetValue(config, out var raw, keys) || raw is null)
        {
            value = null;
            return false;
        }

        switch (raw)
        {
            case bool boolValue:
                value = boolValue;
                return true;
            // bool.TryParse accepts "true" and "false" in any case; "yes" or "1" give no value.
            case string textValue when bool.TryParse(textValue, out var parsedValue):
                value = parsedValue;
                return true;
            default:
                value = null;
                return false;
        }
    }

    public (bool IsValid, List<string> Errors) ValidateConfig(MonoSpecsConfig config)
    {
        var errors = new List<string>();

        // The only rule checked; a config from ParseYaml passes it, because a blank RepoDir is
        // replaced there by "repos".
        if (string.IsNullOrWhiteSpace(config.RepoDir))
            errors.Add("repoDir is required");

        return (errors.Count == 0, errors);
    }
}

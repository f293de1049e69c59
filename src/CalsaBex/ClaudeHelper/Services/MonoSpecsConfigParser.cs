/*
 * Reads a project's MonoSpecs YAML file into a MonoSpecsConfigDto. LoadConfigAsync deserializes
 * the text into an untyped map of nested dictionaries and lists. The static helpers then look up
 * values under one or more alternate key spellings, trimming strings and falling back to defaults.
 * Repository metadata entries and top-level metadata come from MonoSpecsMetadataCodec, which reads
 * the raw YAML text a second time.
 */
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Application.MonoSpecs;
using System.IO;
using YamlDotNet.Serialization.NamingConventions;
using YamlDotNet.Serialization;

namespace CalsaBex.ClaudeHelper.Services;

public class MonoSpecsConfigParser
{
    /// <summary>
    /// 加载项目的 MonoSpecs 配置
    /// </summary>
    public async Task<MonoSpecsConfigDto> LoadConfigAsync(string projectPath)
    {
        var configPath = MonoSpecsPaths.GetConfigPath(projectPath);

        // 如果配置文件不存在，返回非 MonoSpecs 项目
        if (!File.Exists(configPath))
        {
            // A missing file is not an error: the result is flagged as not MonoSpecs, and
            // ConfigPath still shows where the file was looked for.
            return new MonoSpecsConfigDto
            {
                IsMonoSpecs = false,
                RepoDirectory = string.Empty,
                ConfigPath = configPath
            };
        }

        var yamlContent = await File.ReadAllTextAsync(configPath);
        var deserializer = new DeserializerBuilder()
            .WithNamingConvention(CamelCaseNamingConvention.Instance)
            .IgnoreUnmatchedProperties()
            .Build();

        // Deserializing into a plain map rather than a typed class lets the helpers accept both
        // snake_case and camelCase keys; a null result is rejected instead of being treated as a
        // non-MonoSpecs project.
        var configObject = deserializer.Deserialize<Dictionary<object, object>>(yamlContent);
        if (configObject == null)
        {
            throw new InvalidDataException("MonoSpecs configuration is empty.");
        }

        // Defaults to "repos" when neither repo_dir nor repoDir holds a non-blank string;
        // RepoDirectoryRaw keeps this value unresolved.
        var repositoryDirectory = GetStringValue(configObject, "repos", "repo_dir", "repoDir");
        var config = new MonoSpecsConfigDto
        {
            IsMonoSpecs = true,
            ConfigPath = configPath,
            RepoDirectory = repositoryDirectory,
            RepoDirectoryRaw = repositoryDirectory,
            Version = GetStringValue(configObject, "1.0", "version"),
            CommitWhenArchive = GetBoolValue(configObject, false, "commit_when_archive", "commitWhenArchive")
        };

        // 如果是相对路径，转换为绝对路径
        if (!Path.IsPathRooted(config.RepoDirectory))
        {
            // For example, projectPath /work/app with repo_dir "repos" becomes /work/app/repos; a
            // rooted value is kept as written.
            config.RepoDirectory = Path.Combine(projectPath, config.RepoDirectory);
        }

        // 解析 repositories 字段
        config.Repositories = ParseRepositories(configObject, MonoSpecsMetadataCodec.ReadRepositoryEntries(yamlContent));
        config.Metadata = MonoSpecsMetadataCodec.ReadEntries(yamlContent);

        return config;
    }

    /// <summary>
    /// 解析 repositories 配置
    /// </summary>
    private List<MonoSpecsRepositoryConfig>? ParseRepositories(
        Dictionary<object, object> configObject,
        IReadOnlyDictionary<string, List<MonoSpecsMetadataEntry>> repositoryEntries)
    {
        // 检查是否有 repositories 字段
        if (!configObject.ContainsKey("repositories"))
        {
            return null;
        }

        // A repositories key that holds a map or a scalar is treated like a missing one.
        if (configObject["repositories"] is not List<object> repositoriesList)
        {
            return null;
        }

        var repositories = new List<MonoSpecsRepositoryConfig>();

        foreach (var repoObj in repositoriesList)
        {
            if (repoObj is Dictionary<object, object> repoDict)
            {
                // Metadata entries are matched by the trimmed path string, and an unmatched item
                // gets an empty list; a blank code becomes null through the optional getter.
                var repo = new MonoSpecsRepositoryConfig
                {
                    Path = GetStringValue(repoDict, string.Empty, "path"),
                    Url = GetStringValue(repoDict, string.Empty, "url"),
                    Code = GetOptionalStringValue(repoDict, "code"),
                    DisplayName = GetStringValue(repoDict, string.Empty, "display_name", "displayName"),
                    Type = GetStringValue(repoDict, string.Empty, "type"),
                    Icon = GetStringValue(repoDict, string.Empty, "icon"),
                    Optional = GetBoolValue(repoDict, false, "optional"),
                    Tags = GetStringListValue(repoDict, "tags"),
                    Ui = ParseRepositoryUiConfig(repoDict),
                    MetadataEntries = repositoryEntries.GetValueOrDefault(GetStringValue(repoDict, string.Empty, "path"))?.ToList() ?? new List<MonoSpecsMetadataEntry>()
                };

                // 清理空值
                repo.DisplayName = string.IsNullOrEmpty(repo.DisplayName) ? null : repo.DisplayName;
                repo.Type = string.IsNullOrEmpty(repo.Type) ? null : repo.Type;
                repo.Icon = string.IsNullOrEmpty(repo.Icon) ? null : repo.Icon;

                // Items without a non-blank path are dropped, as are list items that are not maps.
                if (!string.IsNullOrEmpty(repo.Path))
                {
                    repositories.Add(repo);
                }
            }
        }

        // An empty result is reported as null, the same as an absent repositories key.
        return repositories.Count > 0 ? repositories : null;
    }

    private static MonoSpecsRepositoryUiConfig? ParseRepositoryUiConfig(Dictionary<object, object> repository)
    {
        if (!TryGetValue(repository, out var uiValue, "ui") ||
            uiValue is not Dictionary<object, object> uiDictionary)
        {
            return null;
        }

        // The ui object exists only when collapseToMore or collapse_to_more holds a bool or a
        // parseable bool string; a ui map without either yields null.
        return TryGetNullableBoolValue(uiDictionary, out var collapseToMore, "collapseToMore", "collapse_to_more")
            ? new MonoSpecsRepositoryUiConfig { CollapseToMore = collapseToMore }
            : null;
    }

    /// <summary>
    /// 获取字符串值
    /// </summary>
    private static string GetStringValue(Dictionary<object, object> config, string defaultValue, params string[] keys)
    {
        // Keys are tried in order, and a missing, non-string or blank value falls through to the
        // next key: repo_dir: "  " with repoDir: "x" returns "x".
        foreach (var key in keys)
        {
            if (config.ContainsKey(key))
            {
                var value = config[key] as string;
                if (value != null && !string.IsNullOrWhiteSpace(value))
                {
                    return value.Trim();
                }
            }
        }

        return defaultValue;
    }

    private static string? GetOptionalStringValue(Dictionary<object, object> config, params string[] keys)
    {
        foreach (var key in keys)
        {
            // Unlike GetStringValue, the first key holding any string decides, so a blank string
            // returns null without trying later keys.
            if (config.TryGetValue(key, out var value) && value is string stringValue)
            {
                var trimmed = stringValue.Trim();
                return trimmed.Length == 0 ? null : trimmed;
            }
        }

        return null;
    }

    /// <summary>
    /// 获取布尔值
    /// </summary>
    private static bool GetBoolValue(Dictionary<object, object> config, bool defaultValue, params string[] keys)
    {
        // Accepts booleans or strings that bool.TryParse understands, such as "True"; anything
        // else, including "yes", gives defaultValue.
        return TryGetNullableBoolValue(config, out var value, keys)
            ? value ?? defaultValue
            : defaultValue;
    }

    /// <summary>
    /// 获取字符串列表值
    /// </summary>
    private List<string> GetStringListValue(Dictionary<object, object> config, string key)
    {
        if (!config.TryGetValue(key, out var value) || value == null)
        {
            return new List<string>();
        }

        // 支持两种格式：
        // 1. YAML 列表
        // 2. 单个字符串
        if (value is List<object> list)
        {
            // Non-string items such as nested maps are skipped: [" a ", "", b] gives ["a", "b"].
            return list.OfType<string>().Where(item => !string.IsNullOrWhiteSpace(item)).Select(item => item.Trim()).ToList();
        }

        if (value is string str && !string.IsNullOrWhiteSpace(str))
        {
            return new List<string> { str.Trim() };
        }

        return new List<string>();
    }

    private static bool TryGetValue(
        Dictionary<object, object> config,
        out object? value,
        params string[] keys)
    {
        foreach (var key in keys)
        {
            // The first key present wins even when its value is null, so later spellings are never
            // consulted.
            if (config.TryGetValue(key, out value))
            {
                return true;
            }
        }

        value = null;
        return false;
    }

    private static bool TryGetNullableBoolValue(
        Dictionary<object, object> config,
        out bool? value,
        params string[] keys)
    {
        // Example: collapseToMore present with a null value beside collapse_to_more: true reports
        // no value, because the null first key ends the lookup.
        if (!TryGetValue(config, out var rawValue, keys) || rawValue is null)
        {
            value = null;
            return false;
        }

        switch (rawValue)
        {
            case bool boolValue:
                value = boolValue;
                return true;
            case string stringValue when bool.TryParse(stringValue, out var parsedValue):
                value = parsedValue;
                return true;
            default:
                value = null;
                return false;
        }
    }
}

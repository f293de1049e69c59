/*
 * Produces a JSON manifest of environment variables derived from configuration. BuildManifest
 * walks the configuration sections named after AppSettingsConfiguration's public properties plus
 * "Urls" and turns each leaf path into a double-underscore key with an inferred type, a
 * sensitivity flag and a default value. It then overlays a fixed set of hand-written definitions,
 * which replace any generated entry that has the same key. The async method serializes the result
 * to schemas/environment-variable-manifest.json under the web root, logs it, and returns the path,
 * version and variable count.
 */
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;
using Microsoft.Extensions.Configuration;
using CalsaBex.Web.Configuration;
using IOFile = System.IO.File;
using IOPath = System.IO.Path;

namespace CalsaBex.Web.Services;

public sealed record EnvironmentVariableManifestGenerationResult(
    string OutputPath,
    string ManifestVersion,
    int VariableCount);

public sealed class EnvironmentVariableManifestGeneratorService : IEnvironmentVariableManifestGeneratorService
{
    private const string ManifestVersion = "1.0";
    /// <summary>
    /// Matched case-insensitively against the environment key, not the colon path. The trailing
    /// alternative only catches keys that are exactly "key" or end in "_key", so "Jwt__SigningKey"
    /// is flagged through "signing" rather than through that alternative.
    /// </summary>
    private static readonly Regex SensitiveKeyPattern = new("(password|pwd|secret|token|apikey|connectionstring|passphrase|credential|signing|privatekey|encryptionkey|(^|_)key$)", RegexOptions.IgnoreCase | RegexOptions.Compiled);
    /// <summary>
    /// Leaf paths listed here are dropped before any entry is generated for them.
    /// </summary>
    private static readonly HashSet<string> ExcludedConfigurationPaths = new(StringComparer.OrdinalIgnoreCase)
    {
        "AI:Providers:DefaultProvider"
    };
    /// <summary>
    /// Because of WhenWritingNull, entries whose DefaultValue, Constraints or ReplacementKey is
    /// null omit those properties from the JSON, so sensitive entries carry no default at all.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        WriteIndented = true,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
    };
    /// <summary>
    /// Built once per process; the lookup is case-insensitive on Key.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, KnownEnvironmentVariableDefinition> KnownDefinitions = BuildKnownDefinitions();

    private readonly ILogger<EnvironmentVariableManifestGeneratorService> _logger;
    private readonly IConfiguration _configuration;

    public string ManifestOutputPath { get; }

    public EnvironmentVariableManifestGeneratorService(
        ILogger<EnvironmentVariableManifestGeneratorService> logger,
        Microsoft.AspNetCore.Hosting.IWebHostEnvironment environment,
        IConfiguration configuration)
    {
        _logger = logger;
        _configuration = configuration;
        // Fixes the output location at construction, so every generation overwrites the same file.
        ManifestOutputPath = IOPath.Combine(
            environment.WebRootPath,
            "schemas",
            "environment-variable-manifest.json");
    }

    public async Task<EnvironmentVariableManifestGenerationResult> GenerateEnvironmentVariableManifestAsync(
        CancellationToken cancellationToken = default)
    {
        var manifest = BuildManifest(_configuration);

        // CreateDirectory is a no-op when the folder already exists, and creating it first lets
        // WriteAllTextAsync succeed on a fresh web root.
        var directory = IOPath.GetDirectoryName(ManifestOutputPath);
        if (!string.IsNullOrWhiteSpace(directory))
        {
            Directory.CreateDirectory(directory);
        }

        var json = JsonSerializer.Serialize(manifest, JsonOptions);
        await IOFile.WriteAllTextAsync(ManifestOutputPath, json, cancellationToken);

        _logger.LogInformation(
            "Generated environment manifest: {Path} ({VariableCount} variables, version {ManifestVersion})",
            ManifestOutputPath,
            manifest.Variables.Count,
            manifest.ManifestVersion);

        return new EnvironmentVariableManifestGenerationResult(
            ManifestOutputPath,
            manifest.ManifestVersion,
            manifest.Variables.Count);
    }

    /// <summary>
    /// generatedAtUtc lets callers pin the timestamp; it falls back to the current UTC time. The
    /// dictionary is case-insensitive, so keys differing only in letter case collapse into one
    /// entry and the later write wins.
    /// </summary>
    public static EnvironmentVariableManifestDocument BuildManifest(IConfiguration configuration, DateTimeOffset? generatedAtUtc = null)
    {
        var variables = new Dictionary<string, EnvironmentVariableManifestEntry>(StringComparer.OrdinalIgnoreCase);

        foreach (var path in ExtractConfigurationLeafPaths(configuration))
        {
            if (ExcludedConfigurationPaths.Contains(path))
            {
                continue;
            }

            // "Database:Provider" becomes "Database__Provider", which matches a known definition
            // that then overwrites this generated entry.
            var envKey = ToEnvironmentVariableKey(path);
            var value = configuration[path];
            var sensitive = IsSensitive(envKey);
            // Sensitive entries never expose their configured value as a default. ValueType is
            // still inferred from the real value.
            variables[envKey] = new EnvironmentVariableManifestEntry
            {
                Key = envKey,
                Description = $"Generated from configuration key '{path}'.",
                Required = false,
                DefaultValue = sensitive ? null : NormalizeValue(value),
                ValueType = InferValueType(value),
                Constraints = null,
                Sensitive = sensitive,
                EffectiveScope = "startup",
                RequiresRestart = true,
                SourceConfig = path,
                Deprecated = false
            };
        }

        // Runs after the generated pass so curated metadata always wins on key collisions; known
        // keys such as DATADIR are emitted even when no configuration path produced them.
        foreach (var knownDefinition in KnownDefinitions.Values)
        {
            var resolvedDefaultValue = ResolveKnownDefaultValue(knownDefinition, configuration);
            variables[knownDefinition.Key] = new EnvironmentVariableManifestEntry
            {
                Key = knownDefinition.Key,
                Description = knownDefinition.Description,
                Required = knownDefinition.Required,
                DefaultValue = resolvedDefaultValue,
                ValueType = knownDefinition.ValueType,
                Constraints = knownDefinition.Constraints,
                Sensitive = knownDefinition.Sensitive,
                EffectiveScope = knownDefinition.EffectiveScope,
                RequiresRestart = knownDefinition.RequiresRestart,
                SourceConfig = knownDefinition.SourceConfig,
                Deprecated = knownDefinition.Deprecated,
                ReplacementKey = knownDefinition.ReplacementKey
            };
        }

        // Sorting yields a stable file order; ToArray is ordinal and ignores case, so "Urls" sorts
        // after "TALLATIA_LOG_FORMAT".
        var sortedVariables = variables.Values
            .OrderBy(item => item.Key, StringComparer.OrdinalIgnoreCase)
            .ToArray();

        return new EnvironmentVariableManifestDocument
        {
            ManifestVersion = ManifestVersion,
            GeneratedAt = (generatedAtUtc ?? DateTimeOffset.UtcNow).ToString("O"),
            Source = "configuration-keys",
            Variables = sortedVariables
        };
    }

    private static IEnumerable<string> ExtractConfigurationLeafPaths(IConfiguration configuration)
    {
        var leafPaths = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        // Only sections named after these properties are scanned, so other configuration, such as
        // environment-only keys, never becomes a generated entry.
        var topLevelKeys = typeof(AppSettingsConfiguration)
            .GetProperties(BindingFlags.Instance | BindingFlags.Public)
            .Select(property => property.Name)
            .Append("Urls")
            .ToArray();

        foreach (var topLevelKey in topLevelKeys)
        {
            var section = configuration.GetSection(topLevelKey);
            // Absent sections are skipped, so properties with no configured values add nothing.
            if (!section.Exists())
            {
                continue;
            }

            CollectLeafPaths(section, topLevelKey, leafPaths);
        }

        return leafPaths;
    }

    /// <summary>
    /// Recurses depth-first and records only sections without children. For example, a "Database"
    /// section with a "Provider" child yields just "Database:Provider", and array items yield index
    /// paths such as "X:0".
    /// </summary>
    private static void CollectLeafPaths(IConfigurationSection section, string currentPath, ISet<string> result)
    {
        var children = section.GetChildren().ToArray();
        if (children.Length == 0)
        {
            result.Add(currentPath);
            return;
        }

        foreach (var child in children)
        {
            CollectLeafPaths(child, $"{currentPath}:{child.Key}", result);
        }
    }

    /// <summary>
    /// Uses the double underscore that .NET environment configuration maps back to ":".
    /// </summary>
    private static string ToEnvironmentVariableKey(string configurationPath)
        => configurationPath.Replace(":", "__", StringComparison.Ordinal);

    /// <summary>
    /// Whitespace-only values become null so they are omitted from the JSON instead of written as
    /// blank defaults.
    /// </summary>
    private static string? NormalizeValue(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return null;
        }

        return value.Trim();
    }

    /// <summary>
    /// Order matters: bool.TryParse accepts only true/false, so "1" reaches the integer check; "42"
    /// is an integer, "3.5" a number (parsed with the current culture), and "[a]" is json. Empty
    /// values default to string.
    /// </summary>
    private static string InferValueType(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return "string";
        }

        var normalized = value.Trim();
        if (bool.TryParse(normalized, out _))
        {
            return "boolean";
        }

        if (long.TryParse(normalized, out _))
        {
            return "integer";
        }

        if (double.TryParse(normalized, out _))
        {
            return "number";
        }

        if (normalized.StartsWith("{", StringComparison.Ordinal) ||
            normalized.StartsWith("[", StringComparison.Ordinal))
        {
            return "json";
        }

        return "string";
    }

    private static bool IsSensitive(string key)
        => SensitiveKeyPattern.IsMatch(key);

    /// <summary>
    /// A configured value overrides the hard-coded default only for non-sensitive definitions that
    /// have a SourceConfig. Sensitive ones, such as ConnectionStrings__Default, never read
    /// configuration and here end with a null default.
    /// </summary>
    private static string? ResolveKnownDefaultValue(
        KnownEnvironmentVariableDefinition definition,
        IConfiguration configuration)
    {
        if (!definition.Sensitive && !string.IsNullOrWhiteSpace(definition.SourceConfig))
        {
            var configValue = configuration[definition.SourceConfig];
            var normalizedConfigValue = NormalizeValue(configValue);
            if (!string.IsNullOrWhiteSpace(normalizedConfigValue))
            {
                return normalizedConfigValue;
            }
        }

        return definition.DefaultValue;
    }

    /// <summary>
    /// Each definition's Key becomes the dictionary key; ToDictionary throws on duplicate keys,
    /// including ones that differ only in case, so new entries need distinct keys.
    /// </summary>
    private static IReadOnlyDictionary<string, KnownEnvironmentVariableDefinition> BuildKnownDefinitions()
    {
        var definitions = new[]
        {
            new KnownEnvironmentVariableDefinition
            {
                Key = "ASPNETCORE_URLS",
                Description = "Kestrel endpoint URLs used by Web service startup.",
                Required = true,
                DefaultValue = "http://localhost:5000",
                ValueType = "url-list",
                SourceConfig = "Urls",
                EffectiveScope = "startup",
                RequiresRestart = true
            },
            new KnownEnvironmentVariableDefinition
            {
                Key = "DATADIR",
                Description = "Base directory for application data and SQLite files.",
                Required = true,
                DefaultValue = "./data",
                ValueType = "path",
                SourceConfig = "DataDir",
                EffectiveScope = "startup",
                RequiresRestart = true
            },
            new KnownEnvironmentVariableDefinition
            {
                Key = "Database__Provider",
                Description = "Database provider selection for the backend runtime.",
                Required = true,
                DefaultValue = "sqlite",
                ValueType = "string",
                SourceConfig = "Database:Provider",
                EffectiveScope = "startup",
                RequiresRestart = true,
                Constraints = new EnvironmentVariableConstraintSet
                {
                    AllowedValues = ["sqlite", "postgresql"]
                }
            },
            new KnownEnvironmentVariableDefinition
            {
                Key = "TALLATIA_LOG_FORMAT",
                Description = "Log format output mode for the backend process.",
                Required = true,
                DefaultValue = "plain",
                ValueType = "string",
                SourceConfig = "TALLATIA_LOG_FORMAT",
                EffectiveScope = "runtime",
                RequiresRestart = false,
                Constraints = new EnvironmentVariableConstraintSet
                {
                    AllowedValues = ["plain", "json"]
                }
            },
            new KnownEnvironmentVariableDefinition
            {
                Key = "ConnectionStrings__Default",
                Description = "Primary database connection string used by data access components.",
                Required = false,
                ValueType = "connection-string",
                SourceConfig = "ConnectionStrings:Default",
                Sensitive = true,
                EffectiveScope = "startup",
                RequiresRestart = true
            }
        };

        return definitions.ToDictionary(item => item.Key, item => item, StringComparer.OrdinalIgnoreCase);
    }
}

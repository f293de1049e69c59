/*
 * Produces a JSON description of environment variables by walking selected configuration sections,
 * turning each leaf path into a double-underscore key, then overlaying a fixed list of known
 * definitions. GenerateEnvironmentVariableManifestAsync calls the static BuildManifest with the
 * injected configuration, serializes the result with the shared JsonOptions and overwrites the
 * file at ManifestOutputPath, which is fixed in the constructor. BuildManifest depends only on the
 * configuration it is given and, unless a timestamp is passed, the clock, so it can be called
 * without a service instance. Keys matching the sensitive pattern get no default taken from
 * configuration. The types at the end are the serialized shape and the internal definition
 * template.
 */
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using CalsaBex.Web.Configuration;

namespace CalsaBex.Web.Services;

/// <summary>
/// Builds a JSON manifest of environment variables from configuration leaf keys plus a fixed set of
/// known definitions, and writes it under the web root.
/// </summary>
public sealed class EnvironmentVariableManifestGeneratorService : IEnvironmentVariableManifestGeneratorService
{
    /// <summary>
    /// Matched against the environment key, case-insensitively and anywhere in the name, so
    /// "DbPasswordHash" or "ApiKeys__X" also count as sensitive.
    /// </summary>
    private static readonly Regex SensitiveKeyPattern = new(
        "(password|pwd|secret|token|apikey|connectionstring|passphrase|credential|signing|privatekey|encryptionkey|(^|_)key$)",
        RegexOptions.Compiled | RegexOptions.IgnoreCase);
    /// <summary>
    /// Exact configuration paths dropped from the generated entries, compared case-insensitively,
    /// so "database:provider" is dropped too; known definitions are never checked against this set.
    /// </summary>
    private static readonly HashSet<string> ExcludedConfigurationPaths = new(StringComparer.OrdinalIgnoreCase)
    {
        "AI:Providers:DefaultProvider",
        "Database:Provider"
    };
    /// <summary>
    /// A prefix excludes the path itself and every child below it, e.g.
    /// "App:HeroSettings:PrimaryProfessions:0".
    /// </summary>
    private static readonly string[] ExcludedConfigurationPathPrefixes =
    [
        "App:HeroSettings:PrimaryProfessions"
    ];
    /// <summary>
    /// Stamped into every document BuildManifest returns; the document class has its own matching
    /// initializer that applies only when ManifestVersion is not set.
    /// </summary>
    private const string ManifestVersion = "1.0";
    /// <summary>
    /// Shared by every write: camelCase names, and null members are omitted, so a sensitive entry's
    /// null DefaultValue or an entry without Constraints or ReplacementKey produces no such JSON
    /// property.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        WriteIndented = true,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
    };
    /// <summary>
    /// Built once when the type initializes and shared by every instance and by the static
    /// BuildManifest; BuildKnownDefinitions reads no other static field, so its place among the
    /// initializers does not matter.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, KnownEnvironmentVariableDefinition> KnownDefinitions = BuildKnownDefinitions();
    private readonly ILogger<EnvironmentVariableManifestGeneratorService> _logger;
    private readonly IConfiguration _configuration;

    /// <summary>
    /// Full file path under the web root, also reported back in the generation result.
    /// </summary>
    public string ManifestOutputPath { get; }

    public EnvironmentVariableManifestGeneratorService(
        ILogger<EnvironmentVariableManifestGeneratorService> logger,
        Microsoft.AspNetCore.Hosting.IWebHostEnvironment environment,
        IConfiguration configuration)
    {
        _logger = logger;
        _configuration = configuration;
        // WebRootPath must be set; Path.Combine throws on a null first segment.
        ManifestOutputPath = Path.Combine(environment.WebRootPath, "schemas", "environment-variable-manifest.json");
    }

    /// <summary>
    /// Builds synchronously, then writes; the cancellation token reaches only the file write, so
    /// cancelling cannot interrupt building the manifest.
    /// </summary>
    public async Task<EnvironmentVariableManifestGenerationResult> GenerateEnvironmentVariableManifestAsync(
        CancellationToken cancellationToken = default)
    {
        var manifest = BuildManifest(_configuration);

        // Path.GetDirectoryName returns null for a root path, and Directory.CreateDirectory throws
        // on null, hence the guard; an existing directory is left as it is.
        var outputDirectory = Path.GetDirectoryName(ManifestOutputPath);
        if (!string.IsNullOrWhiteSpace(outputDirectory))
        {
            Directory.CreateDirectory(outputDirectory);
        }

        var json = JsonSerializer.Serialize(manifest, JsonOptions);
        // Replaces any existing file in full, so the file reflects only the latest run.
        await File.WriteAllTextAsync(ManifestOutputPath, json, cancellationToken);

        _logger.LogInformation(
            "Generated environment manifest: {Path} ({VariableCount} variables, version {ManifestVersion})",
            ManifestOutputPath,
            manifest.Variables.Count,
            manifest.ManifestVersion);

        return new EnvironmentVariableManifestGenerationResult(
            OutputPath: ManifestOutputPath,
            ManifestVersion: manifest.ManifestVersion,
            VariableCount: manifest.Variables.Count);
    }

    /// <summary>
    /// Passing generatedAtUtc makes the output repeatable, since GeneratedAt is the only value
    /// taken from the clock; null uses the current UTC time.
    /// </summary>
    public static EnvironmentVariableManifestDocument BuildManifest(
        IConfiguration configuration,
        DateTimeOffset? generatedAtUtc = null)
    {
        // Keyed case-insensitively so a known definition replaces a generated entry whose key
        // differs only in case.
        var mergedEntries = new Dictionary<string, EnvironmentVariableManifestEntry>(StringComparer.OrdinalIgnoreCase);

        // Each leaf path arrives once, because the extractor de-duplicates paths
        // case-insensitively.
        foreach (var configPath in ExtractConfigurationLeafPaths(configuration))
        {
            if (IsExcludedConfigurationPath(configPath))
            {
                continue;
            }

            // Colons become double underscores, the form the configuration environment provider
            // maps back to sections, e.g. "Database:Path" becomes "Database__Path".
            var key = ToEnvironmentVariableKey(configPath);
            // An empty object or array leaf has no value, so rawValue can be null; that yields a
            // null default and the type "string".
            var rawValue = configuration[configPath];
            var sensitive = IsSensitive(key);

            mergedEntries[key] = new EnvironmentVariableManifestEntry
            {
                Key = key,
                Description = $"Generated from configuration key '{configPath}'.",
                Required = false,
                DefaultValue = sensitive ? null : NormalizeValue(rawValue),
                ValueType = InferValueType(rawValue),
                Constraints = null,
                Sensitive = sensitive,
                EffectiveScope = "startup",
                RequiresRestart = true,
                SourceConfig = configPath,
                Deprecated = false
            };
        }

        // Known definitions run after generated entries so they always overwrite any entry with
        // the same key.
        foreach (var definition in KnownDefinitions.Values)
        {
            // For sensitive known definitions only the hard-coded default is used; the live
            // configuration value is never read into the manifest.
            var defaultValue = definition.Sensitive
                ? definition.DefaultValue
                : ResolveKnownDefaultValue(definition, configuration);
            // A generated entry whose key equals a known key ignoring case is replaced, e.g. a
            // generated "DataDir" entry gives way to "DATADIR", while the generated "Urls" key
            // stays separate from "ASPNETCORE_URLS" and both remain.
            mergedEntries[definition.Key] = new EnvironmentVariableManifestEntry
            {
                Key = definition.Key,
                Description = definition.Description,
                Required = definition.Required,
                DefaultValue = defaultValue,
                ValueType = definition.ValueType,
                Constraints = definition.Constraints,
                Sensitive = definition.Sensitive,
                EffectiveScope = definition.EffectiveScope,
                RequiresRestart = definition.RequiresRestart,
                SourceConfig = definition.SourceConfig,
                Deprecated = definition.Deprecated,
                ReplacementKey = definition.ReplacementKey
            };
        }

        // Sorting makes the output order independent of dictionary insertion; comparison is on
        // upper-cased text, so "App__X" sorts before "ASPNETCORE_URLS" because P comes before S.
        var variables = mergedEntries.Values
            .OrderBy(item => item.Key, StringComparer.OrdinalIgnoreCase)
            .ToArray();

        // The "O" format is the round-trip ISO 8601 form with an explicit offset, which is +00:00
        // for UTC values.
        return new EnvironmentVariableManifestDocument
        {
            ManifestVersion = ManifestVersion,
            GeneratedAt = (generatedAtUtc ?? DateTimeOffset.UtcNow).ToString("O"),
            Source = "configuration-keys",
            Variables = variables
        };
    }

    /// <summary>
    /// Returns only leaves under the chosen roots; the set is case-insensitive, so two paths
    /// differing only in case collapse into one.
    /// </summary>
    private static IEnumerable<string> ExtractConfigurationLeafPaths(IConfiguration configuration)
    {
        var paths = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        // Only sections named by public properties of AppSettingsConfiguration, plus "Urls", are
        // scanned; other configuration roots never appear in the generated entries.
        var rootSections = typeof(AppSettingsConfiguration).GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Select(property => property.Name)
            .Append("Urls")
            .ToArray();

        foreach (var rootName in rootSections)
        {
            var section = configuration.GetSection(rootName);
            // Skipping absent roots matters because CollectLeafPaths would otherwise record a
            // missing root as a childless leaf with a null value.
            if (!section.Exists())
            {
                continue;
            }

            CollectLeafPaths(section, rootName, paths);
        }

        return paths;
    }

    /// <summary>
    /// Depth-first recursion; each path is rebuilt by joining child keys with ":", so array items
    /// appear with index segments, e.g. "App:HeroSettings:PrimaryProfessions:0".
    /// </summary>
    private static void CollectLeafPaths(IConfigurationSection section, string currentPath, ISet<string> result)
    {
        var children = section.GetChildren().ToArray();
        // A section with no children is a leaf; an empty object or array section is therefore
        // recorded as a leaf too.
        if (children.Length == 0)
        {
            result.Add(currentPath);
            return;
        }

        foreach (var child in children)
        {
            CollectLeafPaths(child, currentPath + ":" + child.Key, result);
        }
    }

    private static string ToEnvironmentVariableKey(string configurationPath) =>
        configurationPath.Replace(":", "__", StringComparison.Ordinal);

    /// <summary>
    /// Null or whitespace becomes null, so the JSON omits the default; any other value is trimmed,
    /// e.g. " 5000 " becomes "5000".
    /// </summary>
    private static string? NormalizeValue(string? value) =>
        string.IsNullOrWhiteSpace(value) ? null : value.Trim();

    private static string InferValueType(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return "string";
        }

        var trimmed = value.Trim();
        // Checks go from narrowest to widest: "true" is boolean, "42" is integer, "4.2" is number,
        // and only then a leading brace or bracket marks JSON.
        if (bool.TryParse(trimmed, out _))
        {
            return "boolean";
        }

        // Values too large for long, such as a 25-digit number, fail here and fall through to
        // "number"; "1e3" also fails here but parses as a double.
        if (long.TryParse(trimmed, out _))
        {
            return "integer";
        }

        // Uses the current culture, so whether "4,2" counts as a number depends on the host
        // locale.
        if (double.TryParse(trimmed, out _))
        {
            return "number";
        }

        // Only the first character is checked, so "{abc" is labelled "json" without being parsed.
        if (trimmed.StartsWith("{", StringComparison.Ordinal) || trimmed.StartsWith("[", StringComparison.Ordinal))
        {
            return "json";
        }

        return "string";
    }

    /// <summary>
    /// Runs on the environment key, after colons became "__", so "(^|_)key$" matches "Auth__Key"
    /// but not "Monkey".
    /// </summary>
    private static bool IsSensitive(string key) => SensitiveKeyPattern.IsMatch(key);

    /// <summary>
    /// Exact paths are checked first, then prefixes; requiring ":" after a prefix keeps
    /// "App:HeroSettings:PrimaryProfessionsExtra" from being excluded.
    /// </summary>
    private static bool IsExcludedConfigurationPath(string configPath)
    {
        if (ExcludedConfigurationPaths.Contains(configPath))
        {
            return true;
        }

        foreach (var prefix in ExcludedConfigurationPathPrefixes)
        {
            if (configPath.Equals(prefix, StringComparison.OrdinalIgnoreCase) ||
                configPath.StartsWith(prefix + ":", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Called only for non-sensitive definitions. Example: SourceConfig "TALLATIA_LOG_FORMAT"
    /// holding " json " returns "json"; unset or blank returns "plain". The value is returned
    /// without being checked against Constraints.
    /// </summary>
    private static string? ResolveKnownDefaultValue(
        KnownEnvironmentVariableDefinition definition,
        IConfiguration configuration)
    {
        // A non-empty configuration value overrides the definition's default; whitespace-only
        // values fall back to it.
        if (!string.IsNullOrWhiteSpace(definition.SourceConfig))
        {
            var configurationValue = configuration[definition.SourceConfig];
            var normalizedConfigurationValue = NormalizeValue(configurationValue);
            if (!string.IsNullOrWhiteSpace(normalizedConfigurationValue))
            {
                return normalizedConfigurationValue;
            }
        }

        return definition.DefaultValue;
    }

    private static IReadOnlyDictionary<string, KnownEnvironmentVariableDefinition> BuildKnownDefinitions()
    {
        // SourceConfig holds a colon path read through the configuration indexer; only the
        // connection-string definition is marked sensitive, so its hard-coded default is always
        // what the manifest shows.
        var knownDefinitions = new[]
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
                Description = "Optional SQLite connection string override using Data Source=... path semantics.",
                Required = false,
                DefaultValue = "Data Source=./saves/save0/config/tallatia.db",
                ValueType = "connection-string",
                SourceConfig = "ConnectionStrings:Default",
                Sensitive = true,
                EffectiveScope = "startup",
                RequiresRestart = true
            }
        };

        // Duplicate keys differing only in case would throw here at type initialization.
        return knownDefinitions.ToDictionary(item => item.Key, item => item, StringComparer.OrdinalIgnoreCase);
    }

}

/// <summary>
/// Summary handed back to callers; VariableCount equals the number of entries written to the file.
/// </summary>
public sealed record EnvironmentVariableManifestGenerationResult(
    string OutputPath,
    string ManifestVersion,
    int VariableCount);

/// <summary>
/// Root of the serialized file; with the camelCase policy its members appear as manifestVersion,
/// generatedAt, source and variables.
/// </summary>
public sealed class EnvironmentVariableManifestDocument
{
    public string ManifestVersion { get; init; } = "1.0";

    public string GeneratedAt { get; init; } = string.Empty;

    public string Source { get; init; } = "configuration-keys";

    public IReadOnlyList<EnvironmentVariableManifestEntry> Variables { get; init; } = Array.Empty<EnvironmentVariableManifestEntry>();
}

/// <summary>
/// One environment variable as written to the manifest; nullable members left null are omitted from
/// the JSON.
/// </summary>
public sealed class EnvironmentVariableManifestEntry
{
    public string Key { get; init; } = string.Empty;

    public string Description { get; init; } = string.Empty;

    public bool Required { get; init; }

    public string? DefaultValue { get; init; }

    public string ValueType { get; init; } = "string";

    public EnvironmentVariableConstraintSet? Constraints { get; init; }

    public bool Sensitive { get; init; }

    public string EffectiveScope { get; init; } = "startup";

    public bool RequiresRestart { get; init; } = true;

    public string SourceConfig { get; init; } = string.Empty;

    public bool Deprecated { get; init; }

    public string? ReplacementKey { get; init; }
}

/// <summary>
/// Optional limits on a variable's value; the shown definitions set only AllowedValues, and the
/// unset members are omitted from the output.
/// </summary>
public sealed class EnvironmentVariableConstraintSet
{
    public IReadOnlyList<string>? AllowedValues { get; init; }

    public int? MinLength { get; init; }

    public int? MaxLength { get; init; }

    public string? Pattern { get; init; }
}

/// <summary>
/// Internal template copied member for member into a manifest entry, except that DefaultValue is
/// used unchanged only when Sensitive is true; otherwise a non-blank configuration value at
/// SourceConfig takes its place.
/// </summary>
internal sealed class KnownEnvironmentVariableDefinition
{
    public string Key { get; init; } = string.Empty;

    public string Description { get; init; } = string.Empty;

    public bool Required { get; init; }

    public string? DefaultValue { get; init; }

    public string ValueType { get; init; } = "string";

    public EnvironmentVariableConstraintSet? Constraints { get; init; }

    public bool Sensitive { get; init; }

    public string SourceConfig { get; init; } = string.Empty;

    public string EffectiveScope { get; init; } = "startup";

    public bool RequiresRestart { get; init; } = true;

    public bool Deprecated { get; init; }

    public string? ReplacementKey { get; init; }
}

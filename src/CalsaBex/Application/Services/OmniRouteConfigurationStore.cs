using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Orleans;
using YamlDotNet.Serialization;
using YamlDotNet.Serialization.NamingConventions;

namespace CalsaBex.Application.Services;

/// <summary>
/// The OmniRoute connection settings, kept in their own file beside the frontend config (the
/// frontend config no longer takes an omniRoute group). Reads never return null: with no file the
/// settings are the defaults, integration disabled.
/// </summary>
public sealed class OmniRouteConfigurationStore
{
    public const string SettingsFileName = "omniroute.yaml";

    private static readonly IDeserializer YamlDeserializer = new DeserializerBuilder()
        .WithNamingConvention(CamelCaseNamingConvention.Instance)
        .IgnoreUnmatchedProperties()
        .Build();

    private readonly ISystemManagedVaultService _systemManagedVaultService;

    public OmniRouteConfigurationStore(ISystemManagedVaultService systemManagedVaultService)
    {
        _systemManagedVaultService = systemManagedVaultService;
    }

    public async Task<OmniRouteSettingsSnapshot> GetAsync(CancellationToken cancellationToken = default)
    {
        var path = Path.Combine(_systemManagedVaultService.GetFrontendConfigDirectoryPhysicalPath(), SettingsFileName);
        var node = File.Exists(path)
            ? YamlDeserializer.Deserialize<FrontendConfigOmniRouteDto>(await File.ReadAllTextAsync(path, cancellationToken))
            : null;
        node ??= new FrontendConfigOmniRouteDto();
        return new OmniRouteSettingsSnapshot
        {
            Enabled = node.Enabled,
            ApiEndpoint = node.ApiEndpoint ?? string.Empty,
            ApiKey = node.ApiKey ?? string.Empty,
            UseModelCatalogByAgentCliId = node.UseModelCatalogByAgentCliId ?? new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase),
            UpdatedAtUtc = File.Exists(path) ? File.GetLastWriteTimeUtc(path) : null
        };
    }
}

public static class OmniRouteConfigurationRules
{
    /// <summary>
    /// The trimmed absolute http(s) address without a trailing slash; anything else reads as empty,
    /// that is not configured.
    /// </summary>
    public static string NormalizeApiEndpoint(string? apiEndpoint)
    {
        var trimmed = apiEndpoint?.Trim();
        return Uri.TryCreate(trimmed, UriKind.Absolute, out var uri)
               && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
            ? trimmed!.TrimEnd('/')
            : string.Empty;
    }

    /// <summary>
    /// One entry for each known agent CLI id (off unless the stored map turns it on); stored keys
    /// are trimmed and matched ignoring case, keys of unknown CLIs are dropped.
    /// </summary>
    public static Dictionary<string, bool> NormalizeBranchToggleMap(
        IReadOnlyDictionary<string, bool>? toggles,
        IReadOnlyCollection<string> agentCliIds)
    {
        var normalized = agentCliIds.ToDictionary(id => id, _ => false, StringComparer.OrdinalIgnoreCase);
        foreach (var (key, value) in toggles ?? new Dictionary<string, bool>())
        {
            var trimmedKey = key?.Trim();
            if (!string.IsNullOrEmpty(trimmedKey) && normalized.ContainsKey(trimmedKey))
            {
                normalized[trimmedKey] = value;
            }
        }

        return normalized;
    }
}

public sealed class OmniRouteConnectionResolver
{
    public bool HasUsableApiKey(OmniRouteSettingsSnapshot snapshot) => ResolveApiKey(snapshot) is not null;

    public string? ResolveApiKey(OmniRouteSettingsSnapshot snapshot) =>
        string.IsNullOrWhiteSpace(snapshot.ApiKey) ? null : snapshot.ApiKey.Trim();

    /// <summary>
    /// The gateway root: the normalized endpoint with a trailing "/v1" dropped, so
    /// "http://host:20128/v1" and "http://host:20128" name one gateway. Empty when not configured.
    /// </summary>
    public string ResolveBaseUrl(OmniRouteSettingsSnapshot snapshot)
    {
        var endpoint = OmniRouteConfigurationRules.NormalizeApiEndpoint(snapshot.ApiEndpoint);
        return endpoint.EndsWith("/v1", StringComparison.OrdinalIgnoreCase) ? endpoint[..^3] : endpoint;
    }
}

using System.Security.Cryptography;
using System.Text;

namespace CalsaBex.Application.Services;

public static class MagpieGateway
{
    /// <summary>
    /// Null for a blank value; an invalid one throws the address rules' UserFriendlyException.
    /// </summary>
    public static string? NormalizeBaseUrl(string? baseUrl) => TokenMonitorMagpieAddressRules.Normalize(baseUrl);

    internal static Uri BuildUri(string baseUrl, string path)
    {
        var baseUri = new Uri(baseUrl, UriKind.Absolute);
        return new UriBuilder(baseUri) { Path = baseUri.AbsolutePath.TrimEnd('/') + path, Query = string.Empty }.Uri;
    }

    /// <summary>
    /// Hash of the normalised base URL, the Magpie agent id and the API key, so a cached catalog
    /// can be told apart from one fetched from another server or with another credential without
    /// storing the key.
    /// </summary>
    public static string BuildConfigurationFingerprint(string? baseUrl, string magpieAgentId, string? apiKey)
    {
        var text = string.Join('\n', baseUrl?.TrimEnd('/') ?? string.Empty, magpieAgentId, apiKey ?? string.Empty);
        return Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(text)));
    }
}

public static class MagpieCatalogGate
{
    public static string SelectCatalogSource(bool magpieCatalogUsable) =>
        magpieCatalogUsable ? Contracts.Dto.MagpieCatalogSources.Magpie : Contracts.Dto.MagpieCatalogSources.Native;
}

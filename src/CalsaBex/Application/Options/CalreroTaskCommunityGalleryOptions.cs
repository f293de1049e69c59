namespace CalsaBex.Application.Options;

/// <summary>
/// Configuration options for the optional CalreroTask community gallery.
/// </summary>
public sealed class CalreroTaskCommunityGalleryOptions
{
    /// <summary>
    /// Configuration section name.
    /// </summary>
    public const string SectionName = "PCode:CalreroTaskCommunityGallery";

    /// <summary>
    /// Gets or sets the official gallery base URL.
    /// </summary>
    public string BaseUrl { get; set; } = "https://tasks.example";

    /// <summary>
    /// Gets or sets the index endpoint path.
    /// </summary>
    public string IndexPath { get; set; } = "/index.json";

    /// <summary>
    /// Gets or sets the cache duration for gallery listings.
    /// </summary>
    public TimeSpan CacheDuration { get; set; } = TimeSpan.FromMinutes(3);

    /// <summary>
    /// Gets or sets the per-request timeout.
    /// </summary>
    public TimeSpan RequestTimeout { get; set; } = TimeSpan.FromSeconds(20);

    /// <summary>
    /// Gets or sets the maximum allowed package size in bytes.
    /// </summary>
    public long MaxPackageBytes { get; set; } = 32 * 1024 * 1024;

    /// <summary>
    /// Gets or sets the maximum allowed document size in bytes.
    /// </summary>
    public long MaxDocumentBytes { get; set; } = 4 * 1024 * 1024;

    /// <summary>
    /// Gets or sets a value indicating whether a non-HTTPS base URL is allowed for explicit test overrides.
    /// </summary>
    public bool AllowInsecureBaseUrl { get; set; }

    /// <summary>
    /// Attempts to resolve the configured base URI and enforce the trusted base URL policy.
    /// </summary>
    /// <param name="baseUri">The resolved trusted base URI when configuration is valid.</param>
    /// <param name="error">The validation error when configuration is invalid.</param>
    /// <returns><c>true</c> when the configured base URL is trusted; otherwise <c>false</c>.</returns>
    public bool TryGetTrustedBaseUri(out Uri? baseUri, out string? error)
    {
        // baseUri is null on every failure path, so callers must check the return value before
        // using it.
        baseUri = null;

        if (string.IsNullOrWhiteSpace(BaseUrl) || !Uri.TryCreate(BaseUrl.Trim(), UriKind.Absolute, out var parsed))
        {
            error = "Community gallery base URL is not a valid absolute URL.";
            return false;
        }

        var isHttps = string.Equals(parsed.Scheme, Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase);
        var isHttp = string.Equals(parsed.Scheme, Uri.UriSchemeHttp, StringComparison.OrdinalIgnoreCase);
        // Plain http passes only when AllowInsecureBaseUrl is set. Any other scheme, such as ftp
        // or file, is rejected even with the flag.
        if (!isHttps && !(isHttp && AllowInsecureBaseUrl))
        {
            error = "Community gallery base URL must use https.";
            return false;
        }

        baseUri = parsed.AbsolutePath.EndsWith('/') ? parsed : new Uri(parsed, parsed.AbsolutePath + "/");
        error = null;
        return true;
    }
}

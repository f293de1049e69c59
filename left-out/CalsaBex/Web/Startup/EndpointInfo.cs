using System;

namespace CalsaBex.Web.Startup;

/// <summary>
/// Represents information about a server endpoint.
/// </summary>
public class EndpointInfo
{
    /// <summary>
    /// Full URL of the endpoint (e.g., https://localhost:3721)
    /// </summary>
    public string Url { get; }

    /// <summary>
    /// Protocol of the endpoint (HTTP or HTTPS)
    /// </summary>
    public string Protocol { get; }

    /// <summary>
    /// Port number of the endpoint (nullable if not applicable)
    /// </summary>
    public int? Port { get; }

    /// <summary>
    /// Host address of the endpoint
    /// </summary>
    public string Host { get; }

    /// <summary>
    /// Certificate information (for HTTPS endpoints)
    /// </summary>
    public string? Certificate { get; }

    /// <summary>
    /// Configuration source where the endpoint was discovered
    /// </summary>
    public string ConfigSource { get; }

    /// <summary>
    /// Initializes a new instance of the EndpointInfo class
    /// </summary>
    /// <param name="url">Full URL of the endpoint</param>
    /// <param name="configSource">Configuration source where endpoint was found</param>
    /// <param name="certificate">Certificate information (optional, for HTTPS)</param>
    public EndpointInfo(string url, string configSource, string? certificate = null)
    {
        // Whitespace-only URLs are rejected here so callers can skip them with ArgumentException,
        // the same way they skip malformed ones.
        if (string.IsNullOrWhiteSpace(url))
            throw new ArgumentException("URL cannot be null or empty.", nameof(url));

        // Requiring an absolute URI means values like "localhost:5000" with no scheme are rejected
        // before any field is set.
        if (!Uri.TryCreate(url, UriKind.Absolute, out var uri))
            throw new ArgumentException($"Invalid URL format: {url}", nameof(url));

        // The scheme is lowered once so later comparisons work for "HTTP" or "Https" alike;
        // Protocol stores it uppercased for display and color checks.
        var scheme = uri.Scheme.ToLowerInvariant();
        if (scheme != "http" && scheme != "https")
            throw new NotSupportedException($"Only HTTP and HTTPS protocols are supported. Got: {scheme}");

        Url = url;
        Protocol = scheme.ToUpperInvariant();
        Host = uri.Host;
        Port = uri.Port > 0 ? uri.Port : (scheme == "https" ? 443 : 80);
        
        // Only set Certificate for HTTPS endpoints
        if (Protocol == "HTTPS")
            Certificate = certificate ?? "Default Certificate";
        else
            Certificate = null;
            
        // ConfigSource is taken as given; the banner maps known values like "Kestrel" or "Urls" to
        // labels and prints any other value unchanged.
        ConfigSource = configSource;
    }

    /// <summary>
    /// Gets a formatted display string for the endpoint with proper alignment
    /// </summary>
    /// <returns>Formatted string like "HTTP   : http://0.0.0.0:3722" or "HTTPS  : https://localhost:3721 (Certificate: PCode.Web.localhost)"</returns>
    public string GetDisplayString()
    {
        // Build certificate string if available
        var certString = !string.IsNullOrEmpty(Certificate) ? $" (Certificate: {Certificate})" : "";
        
        // Format protocol with alignment (HTTP/HTTPS + spaces to 7 characters)
        var protocolFormatted = Protocol.PadRight(7); // Both HTTP and HTTPS are 4-5 chars
        
        // Return formatted string: "PROTOCOL  : URL (Certificate: certificate)"
        return $"{protocolFormatted}: {Url}{certString}";
    }
}

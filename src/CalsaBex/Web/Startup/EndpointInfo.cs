using System;

namespace CalsaBex.Web.Startup;

/// <summary>
/// Represents information about a network endpoint (protocol, host, port, etc.)
/// Supports parsing from Kestrel, urls.config, or environment variable configurations
/// </summary>
public class EndpointInfo
{
    /// <summary>
    /// Gets the original URL string
    /// </summary>
    public string Url { get; }
    
    /// <summary>
    /// Gets the protocol (e.g., HTTP, HTTPS)
    /// </summary>
    public string Protocol { get; }
    
    /// <summary>
    /// Gets the port number, or null if not explicitly specified
    /// </summary>
    public int? Port { get; }
    
    /// <summary>
    /// Gets the host address or hostname
    /// </summary>
    public string Host { get; }
    
    /// <summary>
    /// Gets the certificate information, if available
    /// </summary>
    public string Certificate { get; }
    
    /// <summary>
    /// Gets the configuration source (e.g., "Kestrel", "Config", "Environment")
    /// </summary>
    public string ConfigSource { get; }

    /// <summary>
    /// Creates an EndpointInfo instance from a URL string
    /// </summary>
    /// <param name="url">The URL to parse (must be http:// or https://)</param>
    /// <param name="configSource">Source of the configuration (e.g., "Kestrel", "Config")</param>
    /// <param name="certificate">Optional certificate information</param>
    /// <exception cref="ArgumentException">If URL is invalid or unsupported</exception>
    public EndpointInfo(string url, string configSource, string? certificate = null)
    {
        // Empty or whitespace URLs are rejected before parsing, so Uri never sees them.
        if (string.IsNullOrWhiteSpace(url))
        {
            throw new ArgumentException("URL cannot be null or empty.", nameof(url));
        }

        if (!Uri.TryCreate(url, UriKind.Absolute, out var uri))
        {
            throw new ArgumentException($"Invalid URL format: {url}", nameof(url));
        }

        var scheme = uri.Scheme.ToLowerInvariant();
        if (scheme != "http" && scheme != "https")
        {
            // This is NotSupportedException, not ArgumentException, so callers must catch both to
            // skip a bad entry.
            throw new NotSupportedException(
                $"Only HTTP and HTTPS protocols are supported. Got: {scheme}");
        }

        Url = url;
        Protocol = scheme.ToUpperInvariant();
        Host = uri.Host;
        Port = uri.Port > 0 ? uri.Port : (scheme == "https" ? 443 : 80);
        // A certificate passed for HTTP is dropped, and HTTPS without one shows "Default
        // Certificate".
        Certificate = Protocol == "HTTPS" ? (certificate ?? "Default Certificate") : null;
        ConfigSource = configSource;
    }

    /// <summary>
    /// Gets a formatted string representation suitable for console display
    /// </summary>
    public string GetDisplayString()
    {
        // An empty certificate string, such as a path ending in a separator, adds no suffix.
        var certInfo = !string.IsNullOrEmpty(Certificate) ? $" (Certificate: {Certificate})" : "";
        var paddedProtocol = Protocol.PadRight(7); // "HTTPS  " or "HTTP   "
        return $"{paddedProtocol}: {Url}{certInfo}";
    }
}

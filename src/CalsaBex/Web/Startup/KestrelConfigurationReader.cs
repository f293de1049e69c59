using System;
using System.Collections.Generic;
using Microsoft.Extensions.Configuration;

namespace CalsaBex.Web.Startup;

/// <summary>
/// Utility class for reading Kestrel endpoint configuration from appsettings.json
/// </summary>
public class KestrelConfigurationReader
{
    private readonly IConfiguration _configuration;

    public KestrelConfigurationReader(IConfiguration configuration)
    {
        _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
    }

    /// <summary>
    /// Reads configured endpoints
    /// Supports:
    /// - Kestrel section: "Kestrel:Endpoints"
    /// - Direct config key: "Urls": "http://localhost:5000;https://localhost:5001"
    /// - Environment variable: ASPNETCORE_URLS
    /// </summary>
    /// <returns>List of configured endpoints, or the default endpoints if none found</returns>
    public List<EndpointInfo> ReadEndpoints()
    {
        // Try to read from Kestrel:Endpoints first
        var kestrelEndpoints = ReadKestrelEndpoints();
        // Only the first source that yields at least one valid endpoint is used, and sources are
        // never merged. A source whose entries are all invalid falls through to the next.
        if (kestrelEndpoints != null && kestrelEndpoints.Count > 0)
        {
            return kestrelEndpoints;
        }

        // Try to read from Urls config
        var urlsEndpoints = ReadUrlsConfig();
        if (urlsEndpoints != null && urlsEndpoints.Count > 0)
        {
            return urlsEndpoints;
        }

        // Try to read from ASPNETCORE_URLS environment variable
        var envEndpoints = ReadEnvironmentUrls();
        if (envEndpoints != null && envEndpoints.Count > 0)
        {
            return envEndpoints;
        }

        // Return default endpoints as last resort
        return GetDefaultEndpoints();
    }

    /// <summary>
    /// Reads endpoints from Kestrel configuration section
    /// </summary>
    private List<EndpointInfo>? ReadKestrelEndpoints()
    {
        // Any failure reading the section returns null, so the next source is tried.
        try
        {
            var endpoints = new List<EndpointInfo>();
            var kestrelSection = _configuration.GetSection("Kestrel:Endpoints");

            // A section that is missing returns null here. One that exists but has no usable
            // entries returns null at the end.
            if (!kestrelSection.Exists())
            {
                return null;
            }

            foreach (var endpointSection in kestrelSection.GetChildren())
            {
                try
                {
                    var url = endpointSection.GetValue<string>("Url");
                    // Entries without a Url are skipped, not reported.
                    if (string.IsNullOrWhiteSpace(url))
                    {
                        continue;
                    }

                    // Try to get certificate information
                    var certSubject = endpointSection.GetValue<string>("Certificate:Subject");
                    var certStore = endpointSection.GetValue<string>("Certificate:Store");
                    var certPath = endpointSection.GetValue<string>("Certificate:Path");
                    // Precedence is file path, then subject with store, then subject alone. A
                    // store without a subject is ignored.
                    var certificate = BuildCertificateString(certSubject, certStore, certPath);

                    endpoints.Add(new EndpointInfo(url, "Kestrel", certificate));
                }
                catch (ArgumentException ex)
                {
                    // Log warning but continue processing other endpoints
                    Console.WriteLine($"[Warning] Invalid endpoint URL in Kestrel:Endpoints: {ex.Message}");
                }
                catch (NotSupportedException ex)
                {
                    // Log warning but continue processing other endpoints
                    Console.WriteLine($"[Warning] Unsupported protocol in Kestrel:Endpoints: {ex.Message}");
                }
            }

            // An empty list is turned into null so the caller treats this source as absent.
            return endpoints.Count > 0 ? endpoints : null;
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[Warning] Failed to read Kestrel configuration: {ex.Message}");
            return null;
        }
    }

    /// <summary>
    /// Reads endpoints from urls.config "Urls" key
    /// </summary>
    private List<EndpointInfo>? ReadUrlsConfig()
    {
        try
        {
            var urlsString = _configuration.GetValue<string>("Urls");
            if (string.IsNullOrWhiteSpace(urlsString))
            {
                return null;
            }

            return ParseUrlsList(urlsString, "Urls");
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[Warning] Failed to read Urls configuration: {ex.Message}");
            return null;
        }
    }

    /// <summary>
    /// Reads endpoints from ASPNETCORE_URLS environment variable
    /// Supports semicolon-separated list: "http://localhost:5000;https://localhost:5001"
    /// </summary>
    private List<EndpointInfo>? ReadEnvironmentUrls()
    {
        try
        {
            var urlsString = Environment.GetEnvironmentVariable("ASPNETCORE_URLS");
            if (string.IsNullOrWhiteSpace(urlsString))
            {
                return null;
            }

            return ParseUrlsList(urlsString, "Environment");
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[Warning] Failed to read ASPNETCORE_URLS environment variable: {ex.Message}");
            return null;
        }
    }

    /// <summary>
    /// Gets default endpoints when no configuration is found
    /// </summary>
    private List<EndpointInfo> GetDefaultEndpoints()
    {
        // This always returns one endpoint, so ReadEndpoints never returns an empty list.
        return new List<EndpointInfo>
        {
            new EndpointInfo("http://localhost:5000", "Default")
        };
    }

    /// <summary>
    /// Parses a semicolon-separated list of URLs into EndpointInfo objects
    /// </summary>
    private List<EndpointInfo> ParseUrlsList(string urls, string configSource)
    {
        var endpoints = new List<EndpointInfo>();
        var urlArray = urls.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

        foreach (var url in urlArray)
        {
            try
            {
                endpoints.Add(new EndpointInfo(url, configSource));
            }
            catch (ArgumentException ex)
            {
                // Skip invalid URLs but log them
                Console.WriteLine($"[Warning] Invalid URL in {configSource}: {url} - {ex.Message}");
            }
            catch (NotSupportedException ex)
            {
                // Skip unsupported protocols but log them
                Console.WriteLine($"[Warning] Unsupported protocol in {configSource}: {url} - {ex.Message}");
            }
        }

        // This may be empty when every entry failed; callers check Count.
        return endpoints;
    }

    /// <summary>
    /// Builds a certificate display string from Kestrel certificate configuration
    /// </summary>
    private string? BuildCertificateString(string? subject, string? store, string? path)
    {
        if (!string.IsNullOrEmpty(path))
        {
            // Only the file name is shown: "certs/dev.pfx" gives "dev.pfx". A path ending in a
            // separator gives "".
            return System.IO.Path.GetFileName(path) ?? "";
        }

        if (!string.IsNullOrEmpty(subject) && !string.IsNullOrEmpty(store))
        {
            return $"{subject} ({store} Store)";
        }

        if (!string.IsNullOrEmpty(subject))
        {
            return subject;
        }

        return null;
    }
}

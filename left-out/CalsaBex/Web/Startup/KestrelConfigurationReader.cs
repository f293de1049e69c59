using System;
using System.Collections.Generic;
using Microsoft.Extensions.Configuration;

namespace CalsaBex.Web.Startup;

/// <summary>
/// Reads and parses endpoint configuration from multiple sources:
/// - Kestrel:Endpoints section in appsettings.yml
/// - Urls key in appsettings.yml
/// - ASPNETCORE_URLS environment variable
/// - Default fallback endpoints for development
/// </summary>
public class KestrelConfigurationReader
{
    private readonly IConfiguration _configuration;

    /// <summary>
    /// Initializes a new instance of the KestrelConfigurationReader
    /// </summary>
    /// <param name="configuration">Application configuration interface</param>
    public KestrelConfigurationReader(IConfiguration configuration)
    {
        // Fails fast at construction instead of on the first ReadEndpoints call.
        _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
    }

    /// <summary>
    /// Reads all endpoints from configuration sources (priority order):
    /// 1. Kestrel:Endpoints section in appsettings.yml (most comprehensive)
    /// 2. Urls key in appsettings.yml
    /// 3. ASPNETCORE_URLS environment variable
    /// 4. Default fallback endpoints
    /// </summary>
    /// <returns>List of endpoint information</returns>
    public List<EndpointInfo> ReadEndpoints()
    {
        // 1. Try Kestrel:Endpoints configuration (full configuration with certificates)
        var endpoints = ReadKestrelEndpoints();
        // The first source that yields at least one valid endpoint wins; later sources are not
        // merged in, even if an earlier source lists only some URLs.
        if (endpoints != null && endpoints.Count > 0)
            return endpoints;

        // 2. Try Urls configuration key
        endpoints = ReadUrlsConfig();
        if (endpoints != null && endpoints.Count > 0)
            return endpoints;

        // 3. Try ASPNETCORE_URLS environment variable
        endpoints = ReadEnvironmentUrls();
        if (endpoints != null && endpoints.Count > 0)
            return endpoints;

        // 4. Return default endpoints (showing what would work if configured)
        return GetDefaultEndpoints();
    }

    /// <summary>
    /// Reads endpoints from Kestrel:Endpoints configuration section
    /// </summary>
    private List<EndpointInfo>? ReadKestrelEndpoints()
    {
        try
        {
            var endpoints = new List<EndpointInfo>();
            var endpointsSection = _configuration.GetSection("Kestrel:Endpoints");

            // A missing section returns null so ReadEndpoints falls through to the Urls key
            // instead of showing an empty list.
            if (!endpointsSection.Exists())
                return null;

            foreach (var endpointConfig in endpointsSection.GetChildren())
            {
                try
                {
                    var url = endpointConfig.GetValue<string>("Url");
                    // Entries without a Url, such as ones with only a certificate, are skipped
                    // silently.
                    if (string.IsNullOrWhiteSpace(url))
                        continue;

                    // Build certificate information if available
                    var certSubject = endpointConfig.GetValue<string>("Certificate:Subject");
                    var certStore = endpointConfig.GetValue<string>("Certificate:Store");
                    var certPath = endpointConfig.GetValue<string>("Certificate:Path");

                    var certificateInfo = BuildCertificateString(certSubject, certStore, certPath);

                    endpoints.Add(new EndpointInfo(url, "Kestrel", certificateInfo));
                }
                catch (ArgumentException ex)
                {
                    // A bad entry only logs a warning; the remaining entries are still read.
                    Console.WriteLine($"[Warning] Invalid endpoint URL in Kestrel:Endpoints: {ex.Message}");
                }
                catch (NotSupportedException ex)
                {
                    Console.WriteLine($"[Warning] Unsupported protocol in Kestrel:Endpoints: {ex.Message}");
                }
            }

            // A section where every entry was invalid counts as absent, so the next source is
            // tried.
            return endpoints.Count > 0 ? endpoints : null;
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[Warning] Failed to read Kestrel configuration: {ex.Message}");
            return null;
        }
    }

    /// <summary>
    /// Reads endpoints from Urls configuration key
    /// </summary>
    private List<EndpointInfo>? ReadUrlsConfig()
    {
        try
        {
            var urlsValue = _configuration.GetValue<string>("Urls");
            if (string.IsNullOrWhiteSpace(urlsValue))
                return null;

            return ParseUrlsList(urlsValue, "Urls");
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[Warning] Failed to read Urls configuration: {ex.Message}");
            return null;
        }
    }

    /// <summary>
    /// Reads endpoints from ASPNETCORE_URLS environment variable
    /// </summary>
    private List<EndpointInfo>? ReadEnvironmentUrls()
    {
        try
        {
            var urlsValue = Environment.GetEnvironmentVariable("ASPNETCORE_URLS");
            if (string.IsNullOrWhiteSpace(urlsValue))
                return null;

            return ParseUrlsList(urlsValue, "Environment");
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[Warning] Failed to read ASPNETCORE_URLS environment variable: {ex.Message}");
            return null;
        }
    }

    /// <summary>
    /// Gets default endpoints based on the application's known defaults
    /// </summary>
    private List<EndpointInfo> GetDefaultEndpoints()
    {
        // Default endpoints for PCode Web
        return new List<EndpointInfo>
        {
            new EndpointInfo("http://localhost:5000", "Default")
        };
    }

    /// <summary>
    /// Parses a semicolon-separated list of URLs
    /// </summary>
    private List<EndpointInfo> ParseUrlsList(string urls, string configSource)
    {
        var endpoints = new List<EndpointInfo>();
        var urlList = urls.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

        foreach (var url in urlList)
        {
            try
            {
                endpoints.Add(new EndpointInfo(url, configSource));
            }
            catch (ArgumentException ex)
            {
                Console.WriteLine($"[Warning] Invalid URL in {configSource}: {url} - {ex.Message}");
            }
            catch (NotSupportedException ex)
            {
                Console.WriteLine($"[Warning] Unsupported protocol in {configSource}: {url} - {ex.Message}");
            }
        }

        return endpoints;
    }

    /// <summary>
    /// Builds a certificate information string from available certificate configuration
    /// </summary>
    private string? BuildCertificateString(string? subject, string? store, string? path)
    {
        // A certificate file path takes precedence over subject and store; only its file name is
        // shown, e.g. "certs/dev.pfx" becomes "dev.pfx".
        if (!string.IsNullOrEmpty(path))
            return System.IO.Path.GetFileName(path) ?? "";

        // A store is shown only together with a subject; a store alone gives null, which
        // EndpointInfo turns into "Default Certificate" for HTTPS.
        if (!string.IsNullOrEmpty(subject) && !string.IsNullOrEmpty(store))
            return $"{subject} ({store} Store)";

        if (!string.IsNullOrEmpty(subject))
            return subject;

        return null;
    }
}

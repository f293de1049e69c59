using Microsoft.AspNetCore.Mvc;

namespace CalsaBex.Web.Controllers;

/// <summary>
/// Schema endpoint for providing JSON Schema files
/// Provides HTTP access to schema files located in wwwroot/schemas/
/// </summary>
[ApiController]
[Route("api/[controller]")]
public class SchemaController : ControllerBase
{
    private readonly ILogger<SchemaController> _logger;
    private readonly string _appSettingsSchemaPath;
    private readonly string _environmentManifestPath;

    public SchemaController(ILogger<SchemaController> logger, IWebHostEnvironment env)
    {
        _logger = logger;
        // Paths are fixed at construction from the web root; the files are checked for existence
        // on each request, not here.
        _appSettingsSchemaPath = Path.Combine(env.WebRootPath, "schemas", "appsettings.schema.json");
        _environmentManifestPath = Path.Combine(env.WebRootPath, "schemas", "environment-variable-manifest.json");
    }

    /// <summary>
    /// Get AppSettings JSON Schema
    /// GET /api/schema/appsettings
    ///
    /// Returns the AppSettings schema file with security headers and cache control.
    /// Schema path: wwwroot/schemas/appsettings.schema.json
    /// </summary>
    [HttpGet("appsettings")]
    [Produces("application/schema+json")]
    [ProducesResponseType(typeof(string), 200)]
    [ProducesResponseType(304)] // Not Modified
    [ProducesResponseType(404)]
    [ProducesResponseType(410)] // Gone (deprecated)
    public IActionResult GetAppSettingsSchema()
    {
        // AppSettings schema returns HTTP 410 Gone by default
        // unless TALLATIA_APPSETTINGS_SCHEMA_COMPAT_MODE=true is set.
        if (!IsAppSettingsCompatibilityModeEnabled())
        {
            // 410 is the default answer; the file is served only when the environment variable is
            // set to true.
            return StatusCode(StatusCodes.Status410Gone, new
            {
                error = "Schema endpoint deprecated",
                message = "AppSettings schema endpoint has been deprecated. " +
                          "Use /api/schema/environment-manifest instead.",
                recommended_endpoint = "/api/schema/environment-manifest",
                compatibility_mode = "TALLATIA_APPSETTINGS_SCHEMA_COMPAT_MODE=true"
            });
        }

        return ServeJsonFile(_appSettingsSchemaPath, "application/schema+json", "AppSettings schema");
    }

    /// <summary>
    /// Get Environment Variable Manifest
    /// GET /api/schema/environment-manifest
    ///
    /// Returns the environment variable manifest file with security headers and cache control.
    /// Manifest path: wwwroot/schemas/environment-variable-manifest.json
    /// </summary>
    [HttpGet("environment-manifest")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(string), 200)]
    [ProducesResponseType(304)] // Not Modified
    [ProducesResponseType(404)]
    public IActionResult GetEnvironmentManifest()
    {
        return ServeJsonFile(_environmentManifestPath, "application/json", "Environment variable manifest");
    }

    /// <summary>
    /// Serve a JSON file with appropriate headers and caching
    /// </summary>
    private IActionResult ServeJsonFile(string path, string contentType, string description)
    {
        try
        {
            if (!System.IO.File.Exists(path))
            {
                _logger.LogWarning("{Description} file not found: {Path}", description, path);
                return NotFound(new
                {
                    error = $"{description} not found",
                    message = $"Please ensure the application has started and generated {description.ToLowerInvariant()}."
                });
            }

            // Read file content
            var fileContent = System.IO.File.ReadAllText(path);
            // The file is read twice, once as text for the body and once as bytes for the hash. If
            // the file changes between the reads, the ETag may not match the content that is sent.
            var fileBytes = System.IO.File.ReadAllBytes(path);
            // The ETag is computed from the bytes on every request, so any edit to the file
            // changes it without a restart.
            var etag = ComputeETag(fileBytes);

            // Check if client has cached version (If-None-Match header)
            if (Request.Headers.TryGetValue("If-None-Match", out var ifNoneMatch))
            {
                // This is a plain string comparison, so a list of several ETags or a weak W/
                // prefix never matches and the full body is sent.
                if (ifNoneMatch.ToString() == etag)
                {
                    _logger.LogDebug("Returning 304 Not Modified (ETag match)");
                    return StatusCode(StatusCodes.Status304NotModified);
                }
            }

            // Set security and cache headers
            Response.Headers.Append("Cache-Control", "public, max-age=86400");
            Response.Headers.Append("ETag", etag);
            // Uses RFC 1123 format ("R"), the form HTTP date headers require.
            Response.Headers.Append("Last-Modified", System.IO.File.GetLastWriteTimeUtc(path).ToString("R"));

            _logger.LogInformation(
                "Serving {Description} (size: {Size} bytes, ETag: {ETag})",
                description,
                fileBytes.Length,
                etag);

            return Content(fileContent, contentType);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error serving {Description} file", description);
            return StatusCode(StatusCodes.Status500InternalServerError, new
            {
                error = $"Internal server error reading {description.ToLowerInvariant()}"
            });
        }
    }

    /// <summary>
    /// Compute ETag from file content for cache validation
    /// </summary>
    private static string ComputeETag(byte[] content)
    {
        using var sha256 = System.Security.Cryptography.SHA256.Create();
        var hash = sha256.ComputeHash(content);
        // Keeps the first 32 hex characters, which is 128 of the 256 hash bits, and wraps them in
        // quotes as an ETag value needs.
        return $"\"{Convert.ToHexString(hash)[..32]}\"";
    }

    /// <summary>
    /// Check if AppSettings schema compatibility mode is enabled
    ///
    /// The schema endpoint can optionally serve the legacy AppSettings schema
    /// for backward compatibility with the frontend.
    ///
    /// Set environment variable TALLATIA_APPSETTINGS_SCHEMA_COMPAT_MODE=true to enable.
    /// </summary>
    private static bool IsAppSettingsCompatibilityModeEnabled()
    {
        var envValue = Environment.GetEnvironmentVariable("TALLATIA_APPSETTINGS_SCHEMA_COMPAT_MODE");
        // Only "true" in any letter case enables compatibility mode; "1", "yes" or an unset
        // variable all leave it off.
        return string.Equals(envValue, "true", StringComparison.OrdinalIgnoreCase);
    }
}

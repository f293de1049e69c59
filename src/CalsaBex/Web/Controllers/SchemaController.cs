/*
 * Serves the environment-variable manifest JSON from the web root's schemas folder, with ETag
 * revalidation and a one-day cache lifetime. The constructor fixes the file path once. Each
 * request rereads and hashes the file, then answers with the content, 304, 404 or 500.
 */
using Microsoft.AspNetCore.Mvc;
using System.Security.Cryptography;

namespace CalsaBex.Web.Controllers;

/// <summary>
/// Schema API - Serves JSON schema files
/// </summary>
[ApiController]
[Route("api/[controller]")]
public class SchemaController : ControllerBase
{
    private readonly ILogger<SchemaController> _logger;
    /// <summary>
    /// Fixed at construction from WebRootPath, while the file's existence is checked per request.
    /// </summary>
    private readonly string _environmentManifestPath;

    public SchemaController(
        ILogger<SchemaController> logger,
        IWebHostEnvironment env)
    {
        _logger = logger;
        _environmentManifestPath = Path.Combine(
            env.WebRootPath,
            "schemas",
            "environment-variable-manifest.json");
    }

    /// <summary>
    /// GET /api/schema/environment-manifest - Returns environment variable manifest schema
    /// </summary>
    [HttpGet("environment-manifest")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(string), 200)]
    [ProducesResponseType(304)]
    [ProducesResponseType(404)]
    public IActionResult GetEnvironmentManifest()
    {
        return ServeJsonFile(_environmentManifestPath, "application/json", "Environment variable manifest");
    }

    /// <summary>
    /// Serves JSON file with caching headers
    /// </summary>
    private IActionResult ServeJsonFile(string path, string contentType, string description)
    {
        try
        {
            // A missing file yields a 404 with a JSON body rather than an exception, so the
            // manifest can appear later without a restart.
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
            var content = System.IO.File.ReadAllText(path);
            // The ETag is computed from these bytes, so any change to the file on disk yields a
            // new tag on the next request.
            var contentBytes = System.IO.File.ReadAllBytes(path);

            // Calculate ETag
            var etag = ComputeETag(contentBytes);

            // Check If-None-Match header
            if (Request.Headers.TryGetValue("If-None-Match", out var clientETag) && clientETag.ToString() == etag)
            {
                // Only an exact string match with the computed quoted tag gets 304; a header
                // listing several tags or using a W/ prefix falls through, and the full content is
                // sent.
                _logger.LogDebug("Returning 304 Not Modified (ETag match)");
                return StatusCode(304);
            }

            // Set response headers
            Response.Headers.Append("Cache-Control", "public, max-age=86400"); // Cache for 24 hours
            Response.Headers.Append("ETag", etag);
            var lastModified = System.IO.File.GetLastWriteTimeUtc(path);
            // Format "R" writes the RFC 1123 form that HTTP date headers use.
            Response.Headers.Append("Last-Modified", lastModified.ToString("R"));

            _logger.LogDebug("Serving {Description} (size: {Size} bytes, ETag: {ETag})",
                description, contentBytes.Length, etag);

            return Content(content, contentType);
        }
        catch (Exception ex)
        {
            // Any failure is logged and turned into a 500 with a generic message, so the path and
            // exception text are not sent to the client.
            _logger.LogError(ex, "Error serving {Description} file", description);
            return StatusCode(500, new { error = $"Internal server error reading {description.ToLowerInvariant()}" });
        }
    }

    /// <summary>
    /// Computes ETag hash from content
    /// </summary>
    private static string ComputeETag(byte[] content)
    {
        using var md5 = SHA256.Create();
        var hash = md5.ComputeHash(content);
        // The tag is the first 32 hex characters (16 bytes) of the SHA-256 digest, wrapped in
        // double quotes as HTTP ETag syntax requires.
        return "\"" + Convert.ToHexString(hash)[..32] + "\"";
    }
}

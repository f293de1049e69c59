/*
 * Writes a JSON Schema for AppSettingsConfiguration into the web root's schemas folder, where
 * tools can use it to check settings files. GenerateAppSettingsSchemaAsync builds the schema with
 * NJsonSchema from the type's properties and XML docs. It then stamps an id, title, description,
 * assembly version and UTC generation time, writes the file and logs its size. Outside Development
 * an existing file is left as it is, and any failure is logged and rethrown. The output path is
 * fixed once, in the constructor, from WebRootPath.
 */
using System.Threading.Tasks;
using NJsonSchema;
using NJsonSchema.Generation;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using CalsaBex.Web.Configuration;

namespace CalsaBex.Web.Services;

/// <summary>
/// Generates JSON Schema files for PCode configuration types
/// </summary>
public class JsonSchemaGeneratorService : IJsonSchemaGeneratorService
{
    private readonly ILogger<JsonSchemaGeneratorService> _logger;
    private readonly IWebHostEnvironment _env;
    private readonly string _schemaOutputPath;

    public JsonSchemaGeneratorService(
        ILogger<JsonSchemaGeneratorService> logger,
        IWebHostEnvironment env)
    {
        _logger = logger;
        _env = env;
        _schemaOutputPath = Path.Combine(env.WebRootPath, "schemas", "appsettings.schema.json");
    }

    /// <summary>
    /// Generates AppSettings JSON Schema at application startup
    /// </summary>
    public async Task GenerateAppSettingsSchemaAsync()
    {
        // In Development the schema is rebuilt and overwritten on every call; in other
        // environments it is written only when the file is missing.
        try
        {
            // Skip in Production if file exists (schema is build-time artifact in production)
            if (!_env.IsDevelopment() && File.Exists(_schemaOutputPath))
            {
                _logger.LogInformation("Skipping schema generation (exists in Production environment)");
                return;
            }

            _logger.LogInformation("Generating AppSettings JSON Schema...");

            // Ensure directory exists
            var directory = Path.GetDirectoryName(_schemaOutputPath);
            // Path.GetDirectoryName can return null or empty, so the check guards the create call;
            // CreateDirectory also makes any missing parent folders.
            if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            // Configure schema generator settings
            var settings = new SystemTextJsonSchemaGeneratorSettings
            {
                SchemaType = SchemaType.JsonSchema,
                DefaultReferenceTypeNullHandling = ReferenceTypeNullHandling.NotNull,
                FlattenInheritanceHierarchy = true,
                UseXmlDocumentation = true,
                GenerateAbstractProperties = true
            };

            // Generate schema from POCO
            var schema = JsonSchema.FromType<AppSettingsConfiguration>(settings);

            // Set metadata
            schema.Id = "https://schema.example/schemas/appsettings.schema.json";
            schema.Title = "Application Settings";
            schema.Description = "PCode application settings configuration (appsettings.yml)";

            // Add version information using extension data
            if (schema.ExtensionData == null)
            {
                // A freshly generated schema may have no extension-data dictionary, so one is
                // created before the version keys are added.
                schema.ExtensionData = new Dictionary<string, object?>();
            }

            // Get version from PCode.Web assembly
            var version = typeof(AppSettingsConfiguration).Assembly.GetName().Version?.ToString() ?? "unknown";
            // Falls back to "unknown" when the assembly carries no version.
            schema.ExtensionData["version"] = version;
            // The "o" format gives a round-trip ISO 8601 timestamp, so the file content differs on
            // every regeneration.
            schema.ExtensionData["generatedAt"] = DateTime.UtcNow.ToString("o");

            var json = schema.ToJson();
            await File.WriteAllTextAsync(_schemaOutputPath, json);

            // The size is read back from disk after writing, so it counts encoded bytes rather
            // than characters of json.
            var fileInfo = new FileInfo(_schemaOutputPath);
            _logger.LogInformation("✓ Generated AppSettings schema: {Path} ({Size} bytes, version {Version})",
                _schemaOutputPath, fileInfo.Length, version);

            // Validate generated schema has reasonable size
            if (fileInfo.Length < 10_240) // Less than 10KB indicates incomplete schema
            {
                // A small file only raises a warning; it is still kept and startup continues.
                _logger.LogWarning("⚠ Generated schema file is smaller than expected ({Size} bytes). This may indicate incomplete type resolution.",
                    fileInfo.Length);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "✗ Failed to generate AppSettings schema");
            // Rethrowing lets the caller see the failure instead of running with a missing or
            // stale schema.
            throw;
        }
    }
}

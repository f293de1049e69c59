namespace CalsaBex.Web.Services;

/// <summary>
/// Service for generating JSON Schema files for PCode configuration types
/// </summary>
public interface IJsonSchemaGeneratorService
{
    /// <summary>
    /// Generates AppSettings JSON Schema at application startup
    /// Output: src/PCode.Web/wwwroot/schemas/appsettings.schema.json
    /// </summary>
    Task GenerateAppSettingsSchemaAsync();
}

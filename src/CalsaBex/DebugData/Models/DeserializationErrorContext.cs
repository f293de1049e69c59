/*
 * Holds raw JSON that could not be deserialized, along with its platform, session, context and
 * platform version; Platform and RawJsonContent are never null by default.
 */
namespace CalsaBex.DebugData.Models;

public class DeserializationErrorContext
{
    public string Platform { get; set; } = "claude-code";
    public string? SessionId { get; set; }
    public string? Context { get; set; }
    public string? PlatformVersion { get; set; }
    public string RawJsonContent { get; set; } = string.Empty;
}

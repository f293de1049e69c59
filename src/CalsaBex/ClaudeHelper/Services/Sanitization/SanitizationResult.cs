/*
 * Carries the input name, its rewritten form, whether the two differ, and a reason listing each
 * change made.
 */
namespace CalsaBex.ClaudeHelper.Services.Sanitization;

/// <summary>
/// Result of sanitization operation
/// </summary>
public class SanitizationResult
{
    public string OriginalName { get; set; }= string.Empty;

    public string SanitizedName { get; set; }= string.Empty;

    public bool WasSanitized { get; set; }

    public string Reason { get; set; }= string.Empty;
}

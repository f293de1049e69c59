/*
 * Holds a validity flag that starts true, a warnings flag, and lists of error and warning
 * messages.
 */
namespace CalsaBex.ClaudeHelper.Services.Validation;

/// <summary>
/// Result of name validation
/// </summary>
public class ValidationResult
{
    public bool IsValid { get; set; } = true;

    public bool HasWarnings { get; set; }

    public List<string> Errors { get; set; } = [];

    public List<string> Warnings { get; set; } = [];
}

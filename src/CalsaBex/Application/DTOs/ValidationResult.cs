namespace CalsaBex.Application.DTOs;

/// <summary>
/// Outcome of a prompt validation: valid when no error was found.
/// </summary>
public class ValidationResult
{
    public bool IsValid { get; set; }
    public List<ValidationError> Errors { get; set; } = [];

    public static ValidationResult Success() => new() { IsValid = true };

    public static ValidationResult Failure(params ValidationError[] errors) => new()
    {
        IsValid = errors.Length == 0,
        Errors = [.. errors]
    };
}

/// <summary>
/// One validation problem: its kind ("syntax", "metadata", "parameter"), the message, and where
/// it was found (a template position or a metadata field).
/// </summary>
public class ValidationError
{
    public string Type { get; set; } = string.Empty;
    public string Message { get; set; } = string.Empty;
    public int? Line { get; set; }
    public int? Column { get; set; }
    public string? Field { get; set; }
}

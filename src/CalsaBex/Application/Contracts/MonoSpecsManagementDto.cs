/*
 * Holds quick action settings: a list of command items plus a shared default timeout and output
 * size limit. Validation failures use the exception, which carries an error code and per-field
 * errors.
 */
namespace CalsaBex.Application.Contracts;

public class QuickActionsConfigDto
{
    public List<QuickActionConfigItemDto> Commands { get; set; } = new();
    public int DefaultTimeoutSeconds { get; set; }
    public int MaxOutputSizeBytes { get; set; }
}

public class QuickActionConfigItemDto
{
    public string ActionType { get; set; } = string.Empty;
    public string DisplayName { get; set; } = string.Empty;
    public string? Description { get; set; }
    public string? Category { get; set; }
    public bool RequiresSubPath { get; set; }
    public int TimeoutSeconds { get; set; }
}

public class MonoSpecsManagementValidationException : Exception
{
    public MonoSpecsManagementValidationException(
        string message,
        string errorCode,
        IEnumerable<CalsaBex.Application.Contracts.Dto.MonoSpecsManagementFieldErrorDto>? fieldErrors = null)
        : base(message)
    {
        ErrorCode = errorCode;
        // A null field error sequence becomes an empty list, so FieldErrors is never null. A
        // non-null sequence is copied into a new list.
        FieldErrors = fieldErrors?.ToList() ?? [];
    }

    public string ErrorCode { get; }
    public List<CalsaBex.Application.Contracts.Dto.MonoSpecsManagementFieldErrorDto> FieldErrors { get; }
}

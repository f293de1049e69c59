using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Application.Services;

/// <summary>
/// Raised when a standard words save carries error diagnostics; nothing has been written.
/// </summary>
public sealed class ProjectStandardWordsManagementValidationException : Exception
{
    public ProjectStandardWordsManagementValidationException(IReadOnlyList<ProjectStandardWordsDiagnosticDto> diagnostics)
        : base($"Standard words are invalid: {string.Join("; ", diagnostics.Where(diagnostic => string.Equals(diagnostic.Severity, "error", StringComparison.OrdinalIgnoreCase)).Select(diagnostic => diagnostic.Message))}")
    {
        Diagnostics = diagnostics;
    }

    public IReadOnlyList<ProjectStandardWordsDiagnosticDto> Diagnostics { get; }
}

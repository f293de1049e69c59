using CalsaBex.Application.Contracts.Dto;
using Volo.Abp;

namespace CalsaBex.Application.Services;

/// <summary>
/// Carries the error diagnostics of a rejected standard words save, so callers can show them all
/// at once.
/// </summary>
public sealed class ProjectStandardWordsManagementValidationException : UserFriendlyException
{
    public ProjectStandardWordsManagementValidationException(IReadOnlyList<ProjectStandardWordsDiagnosticDto> diagnostics)
        : base("Project standard words are invalid.")
    {
        Diagnostics = diagnostics;
    }

    public IReadOnlyList<ProjectStandardWordsDiagnosticDto> Diagnostics { get; }
}

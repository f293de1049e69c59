using CalsaBex.Application.Contracts.Dto;
using Volo.Abp;

namespace CalsaBex.Application.Services;

/// <summary>
/// Carries every field error found in a standard phrase configuration, so callers can show them
/// all at once.
/// </summary>
public sealed class StandardPhraseValidationException : UserFriendlyException
{
    public StandardPhraseValidationException(IReadOnlyList<StandardPhraseValidationErrorDto> errors)
        : base("Standard phrase configuration is invalid.")
    {
        Errors = errors;
    }

    public IReadOnlyList<StandardPhraseValidationErrorDto> Errors { get; }
}

using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Application.Services;

/// <summary>
/// Carries every field error found while normalizing a standard phrase configuration, so callers
/// can report them all at once.
/// </summary>
public sealed class StandardPhraseValidationException : Exception
{
    public StandardPhraseValidationException(IReadOnlyList<StandardPhraseValidationErrorDto> errors)
        : base($"Standard phrase configuration is invalid: {string.Join("; ", errors.Select(error => $"{error.Field}: {error.Message}"))}")
    {
        Errors = errors;
    }

    public IReadOnlyList<StandardPhraseValidationErrorDto> Errors { get; }
}

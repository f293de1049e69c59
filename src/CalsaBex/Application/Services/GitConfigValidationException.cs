/*
 * Defines two Git settings failures: a user-facing one carrying per-field validation errors, and a
 * plain exception wrapping a parse failure of the stored file.
 */
using CalsaBex.Application.Contracts.Dto;
using Volo.Abp;

namespace CalsaBex.Application.Services;

public sealed class GitConfigValidationException : UserFriendlyException
{
    public GitConfigValidationException(IReadOnlyList<GitConfigValidationErrorDto> errors)
        : base("Git configuration is invalid.")
    {
        Errors = errors;
    }

    /// <summary>
    /// Field paths such as profiles.items[0].email let callers tie each message to an input.
    /// </summary>
    public IReadOnlyList<GitConfigValidationErrorDto> Errors { get; }
}

public sealed class GitConfigInvalidConfigurationException : Exception
{
    public GitConfigInvalidConfigurationException(Exception innerException)
        : base("Git configuration is invalid: the stored file could not be parsed.", innerException)
    {
    }
}

/*
 * Asynchronously extracts a community preset archive, passed as raw bytes, into a staging
 * directory and validates it.
 */
using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Application.Services;

public interface ICommunityPresetArchiveValidator
{
    Task<CommunityPresetArchiveValidationResult> ExtractAndValidateAsync(
        byte[] archive,
        string stagingDirectory,
        CancellationToken cancellationToken = default);
}

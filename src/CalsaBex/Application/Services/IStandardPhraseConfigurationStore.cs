/*
 * Persistence for the standard phrase configuration. It loads it, and saves a full DTO that
 * returns a DTO, both asynchronously.
 */
#pragma warning disable CS8618
#nullable disable
using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Application.Services
{
    public interface IStandardPhraseConfigurationStore
    {
        Task<StandardPhraseConfigurationDto> LoadAsync(CancellationToken cancellationToken = default);

        Task<StandardPhraseConfigurationDto> SaveAsync(
            StandardPhraseConfigurationDto configuration,
            CancellationToken cancellationToken = default);
    }
}

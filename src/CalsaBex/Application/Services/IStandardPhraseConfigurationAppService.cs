/*
 * Application service that gets and updates the standard phrase configuration. Update takes a full
 * DTO and returns a DTO, asynchronously.
 */
#pragma warning disable CS8618
#nullable disable
using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Application.Services
{
    public interface IStandardPhraseConfigurationAppService
    {
        Task<StandardPhraseConfigurationDto> GetAsync(CancellationToken cancellationToken = default);

        Task<StandardPhraseConfigurationDto> UpdateAsync(
            StandardPhraseConfigurationDto input,
            CancellationToken cancellationToken = default);
    }
}

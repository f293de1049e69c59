/*
 * Reads and updates the git configuration document; an update returns the resulting document in
 * the same shape as a read.
 */
using Volo.Abp.Application.Services;
using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Application.Contracts;

public interface IGitConfigAppService : IApplicationService
{
    Task<GitConfigDocumentDto> GetAsync(CancellationToken cancellationToken = default);
    Task<GitConfigDocumentDto> UpdateAsync(GitConfigUpdateRequestDto input, CancellationToken cancellationToken = default);
}

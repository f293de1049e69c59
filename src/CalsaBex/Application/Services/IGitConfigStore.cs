/*
 * Loads and saves the Git config document. Saving takes an update request and returns a document;
 * both calls are asynchronous.
 */
#pragma warning disable CS8618, CS8625
#nullable disable

using CalsaBex.Application.Contracts.Dto;
using Microsoft.Extensions.Options;

namespace CalsaBex.Application.Services;

public interface IGitConfigStore
{
    Task<GitConfigDocumentDto> LoadAsync(CancellationToken cancellationToken = default);

    Task<GitConfigDocumentDto> SaveAsync(GitConfigUpdateRequestDto request, CancellationToken cancellationToken = default);
}

/*
 * A domain service that gives the Orleans layer image reference resolution by passing the session
 * id and image id straight to the images domain service.
 */
using CalsaBex.Application.DTOs;
using CalsaBex.DomainServices;
using Volo.Abp.Domain.Services;

namespace CalsaBex.Orleans;

[AutoConstructor]
internal partial class AIGrainDbService : DomainService
{
    private readonly IImagesDomainService _imagesDomainService;

    internal Task<ResolvedSessionImageDto> ResolveImageReferenceAsync(string sessionId, string imageId)
    {
        return _imagesDomainService.ResolveImageReferenceAsync(sessionId, imageId);
    }
}

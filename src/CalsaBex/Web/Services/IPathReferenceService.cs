/*
 * Lists path reference candidates and normalizes a project's path references; NormalizeAsync takes
 * a nullable list and returns a read-only one for the owning project.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Web.Services;

public interface IPathReferenceService
{
    Task<PathReferenceCandidatesResponseDto> GetCandidatesAsync(CancellationToken cancellationToken = default);

    Task<IReadOnlyList<PathReferenceDto>> NormalizeAsync(
        Guid ownerProjectId,
        IReadOnlyList<PathReferenceDto>? pathReferences,
        CancellationToken cancellationToken = default);
}

/*
 * Validates target project references against an owner project and returns a nullable string. The
 * target list itself may also be null.
 */
#pragma warning disable CS8618
#nullable disable
using CalsaBex.Models;

namespace CalsaBex.Application.Services;

public interface IScheduledPlanTargetProjectValidator
{
    Task<string?> ValidateAsync(
        Guid ownerProjectId,
        IReadOnlyList<TargetProjectReferenceDto>? targetProjects,
        CancellationToken cancellationToken = default);
}

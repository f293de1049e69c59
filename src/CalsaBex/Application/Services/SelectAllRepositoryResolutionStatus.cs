/*
 * Status of a select-all repository resolution: resolved, project missing, or query failed.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Models;
using Volo.Abp.Uow;

namespace CalsaBex.Application.Services;

public enum SelectAllRepositoryResolutionStatus
{
    Resolved,
    ProjectMissing,
    QueryFailed
}

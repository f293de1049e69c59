/*
 * Validates a branch name for a project against a repository path, returning a response.
 */
using System;
using System.Threading.Tasks;
using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Web.Services;

public interface IProjectBranchValidationAppService
{
    Task<BranchValidationResponseDto> ValidateAsync(
        Guid projectId,
        string branchName,
        string repositoryPath);
}

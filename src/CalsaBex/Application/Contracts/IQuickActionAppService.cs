/*
 * Declares an ABP application service that executes a quick action command and returns the quick
 * action configurations.
 */
using CalsaBex.Application.Contracts.Dto;
using Volo.Abp.Application.Services;

namespace CalsaBex.Application.Contracts;

public interface IQuickActionAppService
    : IApplicationService
{
    Task<QuickActionResponseDto> ExecuteAsync(QuickActionCommandDto request);

    Task<QuickActionsConfigDto> GetConfigsAsync();
}

/*
 * Declares the Orleans contract of a string-keyed AI grain for proposal bundle optimization,
 * conversation title optimization, scope suggestion and a health ping. Aliases give the interface
 * and each method an identity independent of the C# name, so changing an alias string breaks
 * existing callers. Long-running calls allow two hours before the caller times out, while the ping
 * allows one minute.
 */
using Orleans;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Application.Contracts.Dto.ScopeSuggestion;

namespace CalsaBex.Orleans;

[Alias("PCode.Orleans.IAIGrain")]
public interface IAIGrain : IGrainWithStringKey
{
    [Alias("OptimizeProposalBundleAsync")]
    [ResponseTimeout("02:00:00")]
    Task<ProposalOptimizationBundleResultDto> OptimizeProposalBundleAsync(ProposalOptimizationBundleRequestDto request);

    /// <summary>
    /// Takes the same request as OptimizeProposalBundleAsync plus an explicit execution route.
    /// </summary>
    [Alias("ExecuteProposalOptimizationBundleAsync")]
    [ResponseTimeout("02:00:00")]
    Task<ProposalOptimizationBundleResultDto> ExecuteProposalOptimizationBundleAsync(
        ProposalOptimizationBundleRequestDto request,
        ProposalOptimizationExecutionRouteDto executionRoute);

    [Alias("PingAsync")]
    [ResponseTimeout("00:01:00")]
    Task<HealthCheckResult> PingAsync(HealthCheckRequest? request = null);

    [Alias("OptimizeConversationTitleAsync")]
    [ResponseTimeout("02:00:00")]
    Task<OptimizedTitleResponseDto> OptimizeConversationTitleAsync(
        string currentTitle,
        string firstUserMessage,
        ProposalOptimizationScenarioSettingsDto? scenarioSettings = null,
        string? locale = null);

    [Alias("SuggestScopeSelectionAsync")]
    [ResponseTimeout("02:00:00")]
    Task<ScopeSuggestionResultDto> SuggestScopeSelectionAsync(ScopeSuggestionRequestDto request);
}

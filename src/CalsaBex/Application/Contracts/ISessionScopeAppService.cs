/*
 * Declares a scope selection suggestion that takes a request DTO and an optional cancellation
 * token.
 */
using CalsaBex.Application.Contracts.Dto.ScopeSuggestion;

namespace CalsaBex.Application.Contracts;

public interface ISessionScopeAppService
{
    Task<ScopeSuggestionResultDto> SuggestScopeSelectionAsync(
        ScopeSuggestionRequestDto request,
        CancellationToken cancellationToken = default);
}

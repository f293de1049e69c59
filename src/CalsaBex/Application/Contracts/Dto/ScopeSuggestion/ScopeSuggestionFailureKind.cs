/*
 * Why a scope suggestion failed: an unusable response or no provider.
 */
namespace CalsaBex.Application.Contracts.Dto.ScopeSuggestion;

public enum ScopeSuggestionFailureKind
{
    InvalidResponse,
    ProviderUnavailable,
}

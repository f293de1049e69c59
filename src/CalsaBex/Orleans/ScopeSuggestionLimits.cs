/*
 * Fixed bounds: request text length 4000 and at most 200 candidates.
 */
namespace CalsaBex.Orleans;

public static class ScopeSuggestionLimits
{
    public const int MaxRequestTextLength = 4000;

    public const int MaxCandidates = 200;
}

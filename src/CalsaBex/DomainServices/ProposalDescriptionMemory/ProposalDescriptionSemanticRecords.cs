/*
 * Results of keyword analysis: the ordered keyword list, plus each alias spelling paired with its
 * canonical keyword and the locale passed in.
 */
namespace CalsaBex.DomainServices.ProposalDescriptionMemory;

internal sealed class ProposalDescriptionKeywordExtractionResult
{
    public List<string> Keywords { get; init; } = new();

    public List<ProposalDescriptionSemanticAliasRecord> AliasMappings { get; init; } = new();
}

internal sealed class ProposalDescriptionSemanticAliasRecord
{
    public string AliasKeyword { get; init; } = string.Empty;

    public string CanonicalKeyword { get; init; } = string.Empty;

    public string Locale { get; init; } = string.Empty;
}

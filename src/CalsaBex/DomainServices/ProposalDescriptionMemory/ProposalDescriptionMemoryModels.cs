/*
 * Data shapes and service contracts for remembering how proposal descriptions were optimized and
 * feeding that memory into later optimizations. By their signatures the interfaces chain: the
 * store loads what is kept for a project path into a ProposalDescriptionMemoryProjectSnapshot, the
 * retriever matches that snapshot against a ProposalDescriptionMemoryQuery into a
 * ProposalDescriptionMemoryRetrievalResult, and the context builder turns that result and the
 * query into a DescriptionOptimizationMemoryContext. The service interface reaches the same end
 * from plain strings, and SaveCandidateAsync writes new optimized descriptions back. On a new
 * instance, strings and lists start empty and nested documents start as empty objects, not null.
 */
namespace CalsaBex.DomainServices.ProposalDescriptionMemory;

/// <summary>
/// Where a learned example sits: candidates are unreviewed, accepted ones were confirmed.
/// </summary>
public enum ProposalDescriptionMemoryEntryStatus
{
    /// <summary>
    /// Both statuses share one ProposalDescriptionExampleDocument shape; the snapshot holds them in
    /// two lists, AcceptedExamples and CandidateExamples.
    /// </summary>
    Candidate,
    Accepted
}

/// <summary>
/// The relation carried by a ProposalDescriptionSemanticKeywordEdge; members take implicit values
/// 0, 1 and 2 in declaration order, so reordering them changes any numeric form.
/// </summary>
public enum ProposalDescriptionSemanticRelationshipType
{
    Alias,
    CoOccurs,
    Correction
}

/// <summary>
/// Which kind of memory fed a description optimization.
/// </summary>
public enum ProposalDescriptionMemoryUsageSourceType
{
    /// <summary>
    /// Tags both retrieved examples and used-memory items; with no explicit values OriginalProposal
    /// is 0 and KeywordNormalization is 10, and inserting a member shifts the numbers of every
    /// member after it.
    /// </summary>
    OriginalProposal,
    AcceptedExample,
    CandidateExample,
    LlmCandidate,
    AutomaticAcceptedExample,
    NegativePattern,
    AutomaticNegativePattern,
    ProjectConvention,
    ActiveConvention,
    SemanticAlias,
    KeywordNormalization
}

/// <summary>
/// One description optimization request, with the keywords extracted from its texts.
/// </summary>
public sealed class ProposalDescriptionMemoryQuery
{
    public string ProjectPath { get; set; } = string.Empty;

    /// <summary>
    /// Each stored document type below carries a ProjectKey of its own, as does
    /// ProposalDescriptionProjectProfile.
    /// </summary>
    public string ProjectKey { get; set; } = string.Empty;

    public string ProjectName { get; set; } = string.Empty;

    public string Title { get; set; } = string.Empty;

    public string Description { get; set; } = string.Empty;

    public string Locale { get; set; } = string.Empty;

    public string? OptimizationDirection { get; set; }

    /// <summary>
    /// Keywords, TitleKeywords and RepositoryNames line up with same-named lists on
    /// ProposalDescriptionExampleDocument and ProposalDescriptionKeywordIndexEntry.
    /// </summary>
    public List<string> Keywords { get; set; } = [];

    public List<string> TitleKeywords { get; set; } = [];

    public List<string> RepositoryNames { get; set; } = [];

    /// <summary>
    /// OptimizationKeywords has no counterpart on any stored document; only the query holds it.
    /// </summary>
    public List<string> OptimizationKeywords { get; set; } = [];
}

/// <summary>
/// An optimized description to remember as a candidate example of its project.
/// </summary>
public sealed class ProposalDescriptionMemoryCandidateWriteRequest
{
    public string ProjectPath { get; set; } = string.Empty;

    public string? ProjectSummary { get; set; }

    public string Locale { get; set; } = string.Empty;

    public string Title { get; set; } = string.Empty;

    /// <summary>
    /// Both originals may be null here, while ProposalDescriptionExampleDocument holds them as
    /// non-null strings that start empty.
    /// </summary>
    public string? OriginalChiefComplaint { get; set; }

    public string? OriginalDescription { get; set; }

    public string OptimizedDescription { get; set; } = string.Empty;

    public string? OptimizationDirection { get; set; }

    public string? PromptVersion { get; set; }

    /// <summary>
    /// UsedMemoryIds holds bare ids and UsedMemories holds id, source type and summary;
    /// ProposalDescriptionMemoryRetrievalSummary has the same pair of lists.
    /// </summary>
    public List<string> UsedMemoryIds { get; set; } = [];

    public List<DescriptionOptimizationMemoryUsedItem> UsedMemories { get; set; } = [];

    /// <summary>
    /// May be null here, whereas RetrievalContext on the retrieval summary starts as an empty
    /// diagnostics object.
    /// </summary>
    public DescriptionOptimizationMemoryRetrievalDiagnostics? RetrievalSummary { get; set; }
}

/// <summary>
/// A project's identity in the memory, with creation and update times; both the snapshot and the
/// retrieval result carry one.
/// </summary>
public sealed class ProposalDescriptionProjectProfile
{
    public string ProjectKey { get; set; } = string.Empty;

    public string ProjectName { get; set; } = string.Empty;

    public string ProjectPath { get; set; } = string.Empty;

    public DateTime CreatedAtUtc { get; set; }

    public DateTime UpdatedAtUtc { get; set; }
}

/// <summary>
/// A learned example: an original description and its optimized form, with the keywords used to
/// find it again.
/// </summary>
public sealed class ProposalDescriptionExampleDocument
{
    /// <summary>
    /// A MemoryId property of the same name also appears on ProposalDescriptionKeywordIndexEntry
    /// and DescriptionOptimizationMemoryUsedItem.
    /// </summary>
    public string MemoryId { get; set; } = string.Empty;

    public string ProjectKey { get; set; } = string.Empty;

    public string ProjectName { get; set; } = string.Empty;

    public string Locale { get; set; } = string.Empty;

    /// <summary>
    /// A new instance starts as Candidate, the enum's first and zero value, until something sets
    /// Accepted.
    /// </summary>
    public ProposalDescriptionMemoryEntryStatus Status { get; set; }

    public string Title { get; set; } = string.Empty;

    public string OriginalChiefComplaint { get; set; } = string.Empty;

    public string OriginalDescription { get; set; } = string.Empty;

    public string OptimizedDescription { get; set; } = string.Empty;

    public string Summary { get; set; } = string.Empty;

    public List<string> Keywords { get; set; } = [];

    public List<string> TitleKeywords { get; set; } = [];

    public List<string> RepositoryNames { get; set; } = [];

    /// <summary>
    /// A plain double starting at 0; no range is enforced here.
    /// </summary>
    public double QualityScore { get; set; }

    public string? PromptVersion { get; set; }

    /// <summary>
    /// Starts as an empty summary, so a new example has no null RetrievalSummary unless one is
    /// assigned.
    /// </summary>
    public ProposalDescriptionMemoryRetrievalSummary RetrievalSummary { get; set; } = new();

    public DateTime CreatedAtUtc { get; set; }

    public DateTime UpdatedAtUtc { get; set; }
}

/// <summary>
/// What an example's optimization was built from.
/// </summary>
public sealed class ProposalDescriptionMemoryRetrievalSummary
{
    public string? ProjectSummary { get; set; }

    public List<string> UsedMemoryIds { get; set; } = [];

    public List<DescriptionOptimizationMemoryUsedItem> UsedMemories { get; set; } = [];

    public List<string> RepositoryNames { get; set; } = [];

    /// <summary>
    /// Starts as an empty object, so the counts read 0 and the keyword lists are empty until
    /// filled.
    /// </summary>
    public DescriptionOptimizationMemoryRetrievalDiagnostics RetrievalContext { get; set; } = new();

    public string? OptimizationDirection { get; set; }
}

/// <summary>
/// Per-project writing rules; a new instance has no rules, and the retrieval result carries this
/// same type as ActiveConventions.
/// </summary>
public sealed class ProposalDescriptionConventionsDocument
{
    public string ProjectKey { get; set; } = string.Empty;

    public string? Locale { get; set; }

    public string? Summary { get; set; }

    public List<string> Rules { get; set; } = [];

    public DateTime UpdatedAtUtc { get; set; }
}

/// <summary>
/// The whole document sits in the snapshot, while the retrieval result keeps only a flat list of
/// its entries.
/// </summary>
public sealed class ProposalDescriptionNegativePatternsDocument
{
    public string ProjectKey { get; set; } = string.Empty;

    public List<ProposalDescriptionNegativePatternEntry> Entries { get; set; } = [];

    public DateTime UpdatedAtUtc { get; set; }
}

/// <summary>
/// A historical mistake to steer away from.
/// </summary>
public sealed class ProposalDescriptionNegativePatternEntry
{
    public string PatternId { get; set; } = string.Empty;

    public string Summary { get; set; } = string.Empty;

    public string? Guidance { get; set; }

    public string? Locale { get; set; }

    public List<string> Keywords { get; set; } = [];

    public List<string> RepositoryNames { get; set; } = [];

    /// <summary>
    /// A plain double with no range set here; index entries carry a field of the same name.
    /// </summary>
    public double ScoreHint { get; set; }

    public DateTime UpdatedAtUtc { get; set; }
}

/// <summary>
/// One project's list of index entries, with its own update time apart from the entries' times.
/// </summary>
public sealed class ProposalDescriptionKeywordIndexDocument
{
    public string ProjectKey { get; set; } = string.Empty;

    public List<ProposalDescriptionKeywordIndexEntry> Entries { get; set; } = [];

    public DateTime UpdatedAtUtc { get; set; }
}

/// <summary>
/// Repeats the searchable fields of an example under the same MemoryId and Status, so a new entry
/// also starts as Candidate.
/// </summary>
public sealed class ProposalDescriptionKeywordIndexEntry
{
    public string MemoryId { get; set; } = string.Empty;

    public ProposalDescriptionMemoryEntryStatus Status { get; set; }

    public List<string> Keywords { get; set; } = [];

    public List<string> TitleKeywords { get; set; } = [];

    public List<string> RepositoryNames { get; set; } = [];

    /// <summary>
    /// FeatureFlags exists only on index entries, not on the example document.
    /// </summary>
    public List<string> FeatureFlags { get; set; } = [];

    public double ScoreHint { get; set; }

    public DateTime UpdatedAtUtc { get; set; }
}

/// <summary>
/// Keywords seen in a project, how they relate, and the typo corrections learned for them.
/// </summary>
public sealed class ProposalDescriptionSemanticGraphDocument
{
    public string ProjectKey { get; set; } = string.Empty;

    public List<ProposalDescriptionSemanticKeywordNode> Nodes { get; set; } = [];

    public List<ProposalDescriptionSemanticKeywordEdge> Edges { get; set; } = [];

    public List<ProposalDescriptionSemanticCorrectionEntry> Corrections { get; set; } = [];

    public DateTime UpdatedAtUtc { get; set; }
}

/// <summary>
/// A node can list its aliases directly, and separately an edge of type Alias can link two
/// keywords.
/// </summary>
public sealed class ProposalDescriptionSemanticKeywordNode
{
    public string Keyword { get; set; } = string.Empty;

    public string CanonicalKeyword { get; set; } = string.Empty;

    public string? Locale { get; set; }

    public List<string> Aliases { get; set; } = [];

    public int OccurrenceCount { get; set; }

    public DateTime LastSeenAtUtc { get; set; }
}

/// <summary>
/// Named from FromKeyword to ToKeyword; Weight is a double and EvidenceCount an int, with no bounds
/// set here.
/// </summary>
public sealed class ProposalDescriptionSemanticKeywordEdge
{
    public string FromKeyword { get; set; } = string.Empty;

    public string ToKeyword { get; set; } = string.Empty;

    public string? Locale { get; set; }

    public ProposalDescriptionSemanticRelationshipType RelationshipType { get; set; }

    public double Weight { get; set; }

    public int EvidenceCount { get; set; }

    public DateTime LastSeenAtUtc { get; set; }
}

/// <summary>
/// Maps an input keyword to a canonical one; DescriptionOptimizationTypoCorrectionContextItem
/// carries the same mapping, confidence and reason without locale, evidence count or time.
/// </summary>
public sealed class ProposalDescriptionSemanticCorrectionEntry
{
    public string InputKeyword { get; set; } = string.Empty;

    public string CanonicalKeyword { get; set; } = string.Empty;

    public string? Locale { get; set; }

    public double Confidence { get; set; }

    public string? Reason { get; set; }

    public int EvidenceCount { get; set; }

    public DateTime LastSeenAtUtc { get; set; }
}

/// <summary>
/// Everything stored for one project, as loaded for retrieval.
/// </summary>
public sealed class ProposalDescriptionMemoryProjectSnapshot
{
    public string ProjectDirectoryPath { get; set; } = string.Empty;

    /// <summary>
    /// Each part starts as an empty instance, so a snapshot can be built for a project with nothing
    /// stored without any null part.
    /// </summary>
    public ProposalDescriptionProjectProfile ProjectProfile { get; set; } = new();

    public ProposalDescriptionConventionsDocument ActiveConventions { get; set; } = new();

    public List<ProposalDescriptionExampleDocument> AcceptedExamples { get; set; } = [];

    public List<ProposalDescriptionExampleDocument> CandidateExamples { get; set; } = [];

    public ProposalDescriptionNegativePatternsDocument NegativePatterns { get; set; } = new();

    public ProposalDescriptionKeywordIndexDocument KeywordIndex { get; set; } = new();

    public ProposalDescriptionSemanticGraphDocument SemanticGraph { get; set; } = new();
}

/// <summary>
/// Pairs a stored example with the source type it was selected under and its Score.
/// </summary>
public sealed class ProposalDescriptionMemoryRetrievedExample
{
    public ProposalDescriptionExampleDocument Example { get; set; } = new();

    public ProposalDescriptionMemoryUsageSourceType SourceType { get; set; }

    public double Score { get; set; }
}

/// <summary>
/// The memories selected for one query, before they are cut to the token budget.
/// </summary>
public sealed class ProposalDescriptionMemoryRetrievalResult
{
    public ProposalDescriptionMemoryQuery Query { get; set; } = new();

    public ProposalDescriptionProjectProfile ProjectProfile { get; set; } = new();

    public ProposalDescriptionConventionsDocument ActiveConventions { get; set; } = new();

    public List<ProposalDescriptionMemoryRetrievedExample> SimilarExamples { get; set; } = [];

    /// <summary>
    /// A flat list of entries, unlike the snapshot's NegativePatterns, which is the whole document.
    /// </summary>
    public List<ProposalDescriptionNegativePatternEntry> NegativePatterns { get; set; } = [];

    public DescriptionOptimizationKeywordNormalizationContext KeywordNormalization { get; set; } = new();
}

/// <summary>
/// Reduces an alias relation to the alias and its canonical keyword, without weight or evidence.
/// </summary>
public sealed class DescriptionOptimizationAliasMappingContextItem
{
    public string AliasKeyword { get; set; } = string.Empty;

    public string CanonicalKeyword { get; set; } = string.Empty;
}

public sealed class DescriptionOptimizationTypoCorrectionContextItem
{
    public string InputKeyword { get; set; } = string.Empty;

    public string CanonicalKeyword { get; set; } = string.Empty;

    public double Confidence { get; set; }

    public string? Reason { get; set; }
}

/// <summary>
/// One memory that went into an optimization; lists of these sit beside plain id lists in the write
/// request and the retrieval summary.
/// </summary>
public sealed class DescriptionOptimizationMemoryUsedItem
{
    public string MemoryId { get; set; } = string.Empty;

    public ProposalDescriptionMemoryUsageSourceType SourceType { get; set; }

    public string Summary { get; set; } = string.Empty;
}

/// <summary>
/// What the retrieval sent: counts per section and the keywords it matched on.
/// </summary>
public sealed class DescriptionOptimizationMemoryRetrievalDiagnostics
{
    /// <summary>
    /// All fields start false, 0 or empty, so a diagnostics object built by default reports no
    /// sections and no keywords.
    /// </summary>
    public bool IncludesConventions { get; set; }

    public int AcceptedExampleCount { get; set; }

    public int CandidateFillCount { get; set; }

    public int NegativePatternCount { get; set; }

    public List<string> QueryKeywords { get; set; } = [];

    /// <summary>
    /// Kept as a separate list from QueryKeywords, so both forms of the keywords can be read side
    /// by side.
    /// </summary>
    public List<string> ExpandedQueryKeywords { get; set; } = [];

    public List<string> RepositoryNames { get; set; } = [];

    public string? OptimizationDirection { get; set; }
}

/// <summary>
/// GetContextAsync takes plain strings that match the ProjectPath, Title, Description, Locale and
/// OptimizationDirection of a ProposalDescriptionMemoryQuery.
/// </summary>
public interface IProposalDescriptionMemoryService
{
    Task<DescriptionOptimizationMemoryContext> GetContextAsync(
        string projectPath,
        string title,
        string description,
        string locale,
        string optimizationDirection = null,
        CancellationToken cancellationToken = default);

    Task SaveCandidateAsync(
        ProposalDescriptionMemoryCandidateWriteRequest request,
        CancellationToken cancellationToken = default);
}

/// <summary>
/// LoadProjectAsync returns a whole snapshot for a path, SaveCandidateAsync takes the same request
/// type as the service's, and ModerateAsync uses request and result types from the Contracts
/// namespace.
/// </summary>
public interface IProposalDescriptionMemoryStore
{
    Task<ProposalDescriptionMemoryProjectSnapshot> LoadProjectAsync(
        string projectPath,
        CancellationToken cancellationToken = default);

    Task SaveCandidateAsync(
        ProposalDescriptionMemoryCandidateWriteRequest request,
        CancellationToken cancellationToken = default);

    Task<Contracts.ProposalDescriptionMemory.ProposalDescriptionMemoryModerationResult> ModerateAsync(
        Contracts.ProposalDescriptionMemory.ProposalDescriptionMemoryModerationRequest request,
        CancellationToken cancellationToken = default);
}

/// <summary>
/// Works on an already loaded snapshot, so retrieval itself takes no project path and reads nothing
/// from the store.
/// </summary>
public interface IProposalDescriptionMemoryRetriever
{
    Task<ProposalDescriptionMemoryRetrievalResult> RetrieveAsync(
        ProposalDescriptionMemoryProjectSnapshot snapshot,
        ProposalDescriptionMemoryQuery query,
        CancellationToken cancellationToken = default);
}

/// <summary>
/// Build is synchronous and takes the query alongside the result, even though the result also holds
/// a Query.
/// </summary>
public interface IProposalDescriptionMemoryContextBuilder
{
    DescriptionOptimizationMemoryContext Build(
        ProposalDescriptionMemoryRetrievalResult retrievalResult,
        ProposalDescriptionMemoryQuery query);
}

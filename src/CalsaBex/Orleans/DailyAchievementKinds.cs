/*
 * Canonical daily achievement kind strings and the legacy aliases that map onto them. Normalize
 * trims its input and looks it up case-insensitively in CanonicalLookup, returning the canonical
 * kind or null. IsSupported only asks whether Normalize found a match. All lists only the
 * canonical kinds, and GrandCompletionGoals names a fixed subset of them.
 */
namespace CalsaBex.Orleans;

public static class DailyAchievementKinds
{
    public const string ProposalCreate = "daily.proposal.create";
    public const string ProposalCreateCli = "daily.proposal.create.cli";
    public const string ProposalGenerate = "daily.proposal.generate";
    public const string ProposalExecute = "daily.proposal.execute";
    public const string ProposalArchive = "daily.proposal.archive";
    public const string AgentComplete = "daily.agent.complete";
    public const string ToolCalls = "daily.tool.calls";
    public const string FullCycle = "daily.full.cycle";
    public const string MultiHero = "daily.multi.hero";
    public const string GeneralComplete = "daily.general.complete";
    public const string ProjectMultiAdvance = "daily.project.multi-advance";
    public const string MonoSpecCrossRepoAdvance = "daily.monospec.cross-repo-advance";
    public const string StandardWordingCalibration = "daily.standard-wording.calibration";
    public const string ReviewSubmission = "daily.review.submission";
    public const string MonoSpecDetected = "daily.monospec.detected";
    public const string MonoSpecSubrepoCollaborator = "daily.monospec.subrepo-collaborator";
    public const string MonoSpecArchiveAutoCommit = "daily.monospec.archive-auto-commit";
    public const string GitAiCommitGeneration = "daily.git.ai-commit-generation";
    /// <summary>
    /// These legacy alias strings are matched exactly as written, apart from case. They appear only
    /// as lookup keys and never in All.
    /// </summary>
    public const string LegacyGeneralCompleteAlias = "dialy.gerneral.complete";
    public const string LegacyCreateAlias = "create";
    public const string LegacyGenerateAlias = "generate";
    public const string LegacyExecuteAlias = "execute";
    public const string LegacyArchiveAlias = "archive";

    /// <summary>
    /// Every canonical kind also maps to itself, so Normalize fixes case as well, e.g.
    /// "DAILY.TOOL.CALLS" becomes "daily.tool.calls". Aliases resolve to their target, so " Create
    /// " is trimmed to "create" and becomes "daily.proposal.create". ProposalCreateCli has no
    /// alias.
    /// </summary>
    private static readonly Dictionary<string, string> CanonicalLookup = new(StringComparer.OrdinalIgnoreCase)
    {
        [ProposalCreate] = ProposalCreate,
        [ProposalCreateCli] = ProposalCreateCli,
        [ProposalGenerate] = ProposalGenerate,
        [ProposalExecute] = ProposalExecute,
        [ProposalArchive] = ProposalArchive,
        [AgentComplete] = AgentComplete,
        [ToolCalls] = ToolCalls,
        [FullCycle] = FullCycle,
        [MultiHero] = MultiHero,
        [GeneralComplete] = GeneralComplete,
        [ProjectMultiAdvance] = ProjectMultiAdvance,
        [MonoSpecCrossRepoAdvance] = MonoSpecCrossRepoAdvance,
        [StandardWordingCalibration] = StandardWordingCalibration,
        [ReviewSubmission] = ReviewSubmission,
        [MonoSpecDetected] = MonoSpecDetected,
        [MonoSpecSubrepoCollaborator] = MonoSpecSubrepoCollaborator,
        [MonoSpecArchiveAutoCommit] = MonoSpecArchiveAutoCommit,
        [GitAiCommitGeneration] = GitAiCommitGeneration,
        [LegacyGeneralCompleteAlias] = GeneralComplete,
        [LegacyCreateAlias] = ProposalCreate,
        [LegacyGenerateAlias] = ProposalGenerate,
        [LegacyExecuteAlias] = ProposalExecute,
        [LegacyArchiveAlias] = ProposalArchive
    };

    /// <summary>
    /// The eighteen canonical kinds in declaration order, with no aliases. A new kind must be added
    /// both here and to CanonicalLookup.
    /// </summary>
    public static readonly string[] All =
    [
        ProposalCreate,
        ProposalCreateCli,
        ProposalGenerate,
        ProposalExecute,
        ProposalArchive,
        AgentComplete,
        ToolCalls,
        FullCycle,
        MultiHero,
        GeneralComplete,
        ProjectMultiAdvance,
        MonoSpecCrossRepoAdvance,
        StandardWordingCalibration,
        ReviewSubmission,
        MonoSpecDetected,
        MonoSpecSubrepoCollaborator,
        MonoSpecArchiveAutoCommit,
        GitAiCommitGeneration
    ];

    /// <summary>
    /// Eight kinds: the four proposal steps plus agent complete, tool calls, full cycle and
    /// multi-hero. GeneralComplete, the CLI create kind and every kind declared after
    /// GeneralComplete are left out.
    /// </summary>
    public static readonly IReadOnlyList<string> GrandCompletionGoals =
    [
        ProposalCreate,
        ProposalGenerate,
        ProposalExecute,
        ProposalArchive,
        AgentComplete,
        ToolCalls,
        FullCycle,
        MultiHero
    ];

    public static bool IsSupported(string? value)
    {
        return Normalize(value) is not null;
    }

    /// <summary>
    /// Null, empty or whitespace gives null before any lookup. Otherwise only the outer whitespace
    /// is trimmed, so "daily. tool.calls" stays unknown and gives null.
    /// </summary>
    public static string? Normalize(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return null;
        }

        return CanonicalLookup.TryGetValue(value.Trim(), out var normalized) ? normalized : null;
    }
}

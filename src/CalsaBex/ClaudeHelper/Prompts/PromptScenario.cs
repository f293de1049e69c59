namespace CalsaBex.ClaudeHelper.Prompts;

/// <summary>
/// The prompt scenarios; each one loads "{kebab-case name}.{locale}.json" with its ".hbs"
/// template from the prompt root.
/// </summary>
public enum PromptScenario
{
    OptimizeProposalBundle,
    OptimizeBundleProposal,
    OptimizeConversationTitle,
    SessionAnnotationProcessing,
    AutoComposeCommit,
    ConversationTitleOptimization,
    SmartScopeSelection,
    ConvertToProposalCalreroSkill,
    OpenspecV1Explore,
    OpenspecV1New,
    OpenspecV1Apply,
    OpenspecV1Ff,
    OpenspecV1Archive,
    OpenspecV1ProposalGenerate,
    OpenspecV1ProposalExecution,
    OpenspecV1ProposalArchive,
}

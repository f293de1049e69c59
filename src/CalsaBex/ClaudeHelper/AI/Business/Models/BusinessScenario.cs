namespace CalsaBex.ClaudeHelper.AI.Business.Models;

/// <summary>
/// Defines business scenarios for AI gateway operations.
/// </summary>
public enum BusinessScenario
{
    /// <summary>
    /// Generating a proposal from requirements.
    /// </summary>
    ProposalGeneration,

    /// <summary>
    /// Optimizing or refining an existing proposal.
    /// </summary>
    ProposalOptimization,

    /// <summary>
    /// Creating a new conversational session.
    /// </summary>
    SessionCreation,

    /// <summary>
    /// Continuing an existing session with new input.
    /// </summary>
    SessionOperation,

    /// <summary>
    /// Code review and analysis.
    /// </summary>
    CodeReview,

    /// <summary>
    /// Documentation generation.
    /// </summary>
    DocumentationGeneration,

    /// <summary>
    /// Custom scenario not predefined in configuration.
    /// </summary>
    Custom
}

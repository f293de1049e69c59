using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Application.DTOs;
using CalsaBex.Models;

namespace CalsaBex.ClaudeHelper.AI.Prompts;

/// <summary>
/// Service for retrieving AI prompts from PCode.Prompts package can.
/// Proposal optimization now uses a bundled orchestration prompt to reduce round-trips.
/// </summary>
public interface IPromptProvider
{
    /// <summary>
    /// Gets the bundled proposal optimization prompt for a proposal name and description.
    /// </summary>
    Task<string> GetProposalOptimizationBundlePromptAsync(
        string title,
        string description,
        string locale = "zh-CN",
        bool isDefaultTitle = false,
        string? optimizationDirection = null,
        ProposalOptimizationScenarioSettingsDto? scenarioSettings = null,
        IReadOnlyList<ResolvedSessionImageDto>? imageContexts = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets the session annotation processing prompt that guides AI to process annotation files.
    /// The prompt instructs AI to read annotations, decide whether to process target files,
    /// and write the decision (AGREE/REJECT) into the annotation frontmatter.
    /// </summary>
    /// <param name="sessionId">Session ID.</param>
    /// <param name="proposalName">Proposal name.</param>
    /// <param name="annotations">The annotation content (combined text from annotation files).</param>
    /// <param name="locale">Language locale.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>The processed prompt string with annotation content.</returns>
    Task<string> GetSessionAnnotationProcessingPromptAsync(
        string sessionId,
        string? proposalName,
        string annotations,
        string locale = "zh-CN",
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets the composer commit prompt for generating a git commit message from staged diff data.
    /// </summary>
    /// <param name="fileChangesXml">File changes in XML format with patch content.</param>
    /// <param name="projectPath">Project path for codebase exploration.</param>
    /// <param name="locale">Language locale for commit message.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>The processed prompt string with file changes.</returns>
    Task<string> GetAutoComposeCommitPromptAsync(
        string fileChangesXml,
        string projectPath,
        string locale = "en-US",
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets the conversation title optimization prompt.
    /// Uses an optimized prompt focused on title generation only.
    /// </summary>
    /// <param name="currentTitle">Current conversation title (e.g., "铁熊牛导入") - conversation display name</param>
    /// <param name="firstUserMessage">First user message</param>
    /// <param name="scenarioSettings">Optional scenario settings</param>
    /// <param name="locale">Language locale</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>The optimization prompt string</returns>
    Task<string> GetConversationTitleOptimizationPromptAsync(
        string currentTitle,
        string? firstUserMessage,
        ProposalOptimizationScenarioSettingsDto? scenarioSettings = null,
        string locale = "en-US",
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets the smart scope selection prompt for AI-driven repository recommendation.
    /// Uses the prompt from PrecisionSuggestScopeSelectionPrompt.cs.
    /// </summary>
    /// <param name="requestText">User's natural language input</param>
    /// <param name="candidates">Available candidates context</param>
    /// <param name="scenarioSettings">Optional scenario settings</param>
    /// <param name="locale">Language locale</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>The smart selection prompt string</returns>
    Task<string> GetSmartScopeSelectionPromptAsync(
        string requestText,
        IReadOnlyList<CalsaBex.Application.Contracts.Dto.ScopeSuggestion.ScopeCandidateDto> candidates,
        ProposalOptimizationScenarioSettingsDto? scenarioSettings = null,
        string locale = "en-US",
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets the convert-to-proposal Calrero skill prompt for generating proposal content.
    /// Uses the prompt from conver-to-proposal-skill.md calrero-files.
    /// </summary>
    /// <param name="sessionTitle">Session title/description</param>
    /// <param name="projectId">Project ID for context</param>
    /// <param name="locale">Language locale</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>The convert-to-proposal Calrero skill prompt string</returns>
    Task<string> GetConvertToProposalCalreroSkillPromptAsync(
        string? sessionTitle,
        string projectId,
        string locale = "en-US",
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets the OpenSpec V1 explore (Deep Analysis) prompt.
    /// This prompt guides AI through the OpenSpec deep analysis workflow without creating files.
    /// </summary>
    /// <param name="projectPath">Optional project path for navigating to the working directory.</param>
    /// <param name="locale">Language locale.</param>
    /// <param name="planningDirectionInstructions">Optional planning direction instructions appended after the explore agent.</param>
    /// <param name="proposalContentLanguage">Locale used for localizing existing but optional proposal files.</param>
    /// <param name="repositoryScopeInstructions">Optional instructions constraining cross-repository analysis to declared repositories.</param>
    /// <param name="omitNonInteractiveHints">Omit the trailing "# Non-Interactive" block; the caller owns equivalent non-interactive guidance.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>The OpenSpec V1 explore prompt string.</returns>
    Task<string> GetOpenspecV1ExplorePromptAsync(
        string? projectPath = null,
        string locale = "en-US",
        string? planningDirectionInstructions = null,
        string proposalContentLanguage = "en-US",
        string? repositoryScopeInstructions = null,
        bool omitNonInteractiveHints = false,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets the OpenSpec V1 new with name prompt.
    /// This prompt guides AI to create a new OpenSpec change with a specified name.
    /// </summary>
    /// <param name="changeName">Kebab-case slug of the change name.</param>
    /// <param name="changeDescription">User description to use as context.</param>
    /// <param name="locale">Language locale.</param>
    /// <param name="planningDirectionInstructions">Optional planning direction instructions appended after the new command.</param>
    /// <param name="proposalContentLanguage">Locale used for optional proposal files.</param>
    /// <param name="repositoryScopeInstructions">Optional instructions constraining cross-repository analysis to declared repositories.</param>
    /// <param name="omitNonInteractiveHints">Omit the trailing "# Non-Interactive" block; the caller owns equivalent non-interactive guidance.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>The OpenSpec V1 new with name prompt string.</returns>
    Task<string> GetOpenspecV1NewWithNamePromptAsync(
        string changeName,
        string changeDescription,
        string locale = "en-US",
        string? planningDirectionInstructions = null,
        string proposalContentLanguage = "en-US",
        string? repositoryScopeInstructions = null,
        bool omitNonInteractiveHints = false,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets the OpenSpec V1 apply prompt.
    /// This prompt guides AI to execute a specified change from the application list.
    /// </summary>
    /// <param name="changeName">Name of the change to apply.</param>
    /// <param name="locale">Language locale.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>The OpenSpec V1 apply prompt string.</returns>
    Task<string> GetOpenspecV1ApplyPromptAsync(
        string changeName,
        string locale = "en-US",
        bool omitNonInteractiveHints = false,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets the OpenSpec V1 fast-forward prompt.
    /// This prompt guides AI to fast-forward through a specified change from planning to implementation.
    /// </summary>
    /// <param name="changeName">Name of the change to fast-forward.</param>
    /// <param name="changeDescription">User description to use as context.</param>
    /// <param name="locale">Language locale.</param>
    /// <param name="planningDirectionInstructions">Optional planning direction instructions appended after the ff command.</param>
    /// <param name="proposalContentLanguage">Locale used for optional proposal files.</param>
    /// <param name="repositoryScopeInstructions">Optional instructions constraining cross-repository analysis to declared repositories.</param>
    /// <param name="omitNonInteractiveHints">Omit the trailing "# Non-Interactive" block; the caller owns equivalent non-interactive guidance.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>The OpenSpec V1 fast-forward prompt string.</returns>
    Task<string> GetOpenspecV1FfPromptAsync(
        string changeName,
        string changeDescription,
        string locale = "en-US",
        string? planningDirectionInstructions = null,
        string proposalContentLanguage = "en-US",
        string? repositoryScopeInstructions = null,
        bool omitNonInteractiveHints = false,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets the OpenSpec V1 archive prompt.
    /// This prompt guides AI to archive a specified change with validation and verification.
    /// </summary>
    /// <param name="changeName">Name of the change to archive.</param>
    /// <param name="locale">Language locale.</param>
    /// <param name="projectPath">Optional project working directory path.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>The OpenSpec V1 archive prompt string.</returns>
    Task<string> GetOpenspecV1ArchivePromptAsync(
        string changeName,
        string locale = "en-US",
        string? projectPath = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets the OpenSpec V1 new with repositories prompt.
    /// This prompt instructs AI to create proposals based on the specified target repositories.
    /// Each repository will have its own OpenSpec directory in its targetBranch.
    /// </summary>
    /// <param name="changeName">Kebab-case slug of the change name.</param>
    /// <param name="changeDescription">User description to use as context.</param>
    /// <param name="targetRepositories">List of repositories to create proposals for.</param>
    /// <param name="locale">Language locale.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>The OpenSpec V1 new with repositories prompt string.</returns>
    Task<string> GetOpenspecV1NewWithRepositoriesPromptAsync(
        string changeName,
        string changeDescription,
        IReadOnlyList<TargetRepositoryDto> targetRepositories,
        string locale = "en-US",
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets a prompt by its ID with context replacement.
    /// Context keys in the template are replaced with values from the context dictionary.
    /// </summary>
    /// <param name="promptId">The prompt ID.</param>
    /// <param name="context">Context dictionary for variable substitution.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>The processed prompt content string.</returns>
    Task<string> GetPromptByIdAsync(
        string promptId,
        Dictionary<string, object> context,
        CancellationToken cancellationToken = default);
}

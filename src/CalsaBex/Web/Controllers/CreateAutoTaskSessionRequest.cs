using System.ComponentModel.DataAnnotations;
using System.Text.Json;

namespace CalsaBex.Web.Controllers;

/// <summary>
/// Request for auto-creating a task session
/// </summary>
public class CreateAutoTaskSessionRequest
{
    /// <summary>Session title</summary>
    [Required]
    public string Title { get; set; } = string.Empty;

    /// <summary>Whether the title is the system default title</summary>
    public bool IsDefaultTitle { get; set; }

    /// <summary>Associated Project ID (required)</summary>
    [Required]
    public Guid ProjectId { get; set; }

    /// <summary>Prompt template ID</summary>
    public string? PromptId { get; set; }

    /// <summary>Task content</summary>
    public string? Message { get; set; }

    /// <summary>Repository path (optional)</summary>
    public string? RepositoryPath { get; set; }

    /// <summary>Target type (optional)</summary>
    public string? TargetType { get; set; }

    /// <summary>Vault ID</summary>
    public string? VaultId { get; set; }

    /// <summary>Output Vault ID</summary>
    public string? OutputVaultId { get; set; }

    /// <summary>Reference Vault IDs (optional)</summary>
    public List<string>? ReferenceVaultIds { get; set; }

    /// <summary>Target Project Reference list</summary>
    public List<CalsaBex.Models.TargetProjectReferenceDto>? TargetProjects { get; set; }

    /// <summary>Research direction</summary>
    public string? ResearchDirection { get; set; }

    /// <summary>Preset task ID</summary>
    public string? PresetTaskId { get; set; }

    /// <summary>Preset task locale</summary>
    public string? PresetTaskLocale { get; set; }

    /// <summary>Preset task input (JSON object)</summary>
    public JsonElement? PresetTaskInput { get; set; }

    /// <summary>Project repository URLs</summary>
    public List<string>? RepositoryUrls { get; set; }

    /// <summary>Project repository Project IDs</summary>
    public List<Guid>? ProjectIds { get; set; }

    /// <summary>Whether to push targeted repositories to remote</summary>
    public bool NeedPush { get; set; }

    /// <summary>Whether push should run pull --rebase first</summary>
    public bool? PullRebaseBeforePush { get; set; }

    /// <summary>Target branch mode for push</summary>
    public string? TargetBranchMode { get; set; }

    /// <summary>Target branch name for push</summary>
    public string? TargetBranchName { get; set; }

    /// <summary>Script extraction config key</summary>
    public string? ScriptKey { get; set; }

    /// <summary>Hero ID for hero-driven sessions</summary>
    public string? HeroId { get; set; }
}

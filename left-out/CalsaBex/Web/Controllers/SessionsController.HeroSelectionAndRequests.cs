/*
 * Picks which hero runs an auto-task session and defines the request and response shapes for the
 * session endpoints. ResolveAutoTaskHeroSelectionAsync first resolves a script key. It then loads
 * that key's dungeon roster from an Orleans grain and walks the roster through a fixed fallback
 * order. It returns the chosen hero along with a label naming the rule that picked it. The classes
 * below are plain data carriers bound from request bodies or returned as results, and ASP.NET Core
 * model binding validates their [Required] properties before an action runs.
 */
using System.ComponentModel.DataAnnotations;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text.Json;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Volo.Abp.AspNetCore.Mvc;
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Models;
using CalsaBex.Orleans;
using CalsaBex.Orleans.GAgents;
using CalsaBex.ClaudeHelper;
using PCode.Platform.Abstractions;
using Volo.Abp.DependencyInjection;
using Orleans;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.AspNetCore.SignalR;

namespace CalsaBex.Web.Controllers;

/// <summary>
/// 会话管理 API - 提供会话CRUD和会话内消息发送
/// </summary>
[ApiController]
[AutoConstructor]
[Route("api/[controller]")]
public partial class SessionsController : AbpControllerBase
{
    /// <summary>
    /// Returns a five-part tuple. HeroSource is one of requested-dungeon-hero, dungeon-captain,
    /// special-emergency-team, system-default-hero or no-executable-hero. HeroId, HeroName and
    /// RequestedExecutorType are all null in the last case, and HeroId is non-null in every other
    /// case.
    /// </summary>
    private async Task<(string ScriptKey, AIProviderType? RequestedExecutorType, string HeroSource, string? HeroId, string? HeroName)>
        ResolveAutoTaskHeroSelectionAsync(CreateAutoTaskSessionRequest request)
    {
        // The script key is derived from both PromptId and the optional ScriptKey. The same key is
        // returned in every branch, so callers get it even when no hero is found.
        var scriptKey = HeroDungeonCatalog.ResolveAutoTaskScriptKey(request.PromptId, request.ScriptKey);
        // roster can be null, so every lookup below uses ?. and a null roster falls straight
        // through to no-executable-hero.
        var roster = await _grainFactory.GetHeroDungeonConfigurationGrain().GetDungeonAsync(scriptKey);
        // A requested HeroId matches case-insensitively, so "Hero-A" finds a member whose HeroId
        // is "hero-a". That match is taken whatever its IsDefault, IsEnabled or IsMissing flags
        // are. A null HeroId skips this step.
        var requestedMember = request.HeroId == null
            ? null
            : roster?.Members.FirstOrDefault(member => string.Equals(member.HeroId, request.HeroId, StringComparison.OrdinalIgnoreCase));
        if (requestedMember != null)
        {
            return (scriptKey, requestedMember.ExecutorType, "requested-dungeon-hero", requestedMember.HeroId, requestedMember.Name);
        }

        // Without a requested match, the first non-default member that is enabled, not missing and
        // has a non-blank HeroId wins. Roster order decides between several eligible members.
        var dungeonHero = roster?.Members.FirstOrDefault(member =>
            !member.IsDefault &&
            member.IsEnabled &&
            !member.IsMissing &&
            !string.IsNullOrWhiteSpace(member.HeroId));

        if (dungeonHero != null)
        {
            return (scriptKey, dungeonHero.ExecutorType, "dungeon-captain", dungeonHero.HeroId, dungeonHero.Name);
        }

        // Default members are tried only after every non-default member is ruled out, with the
        // same enabled, not-missing and non-blank checks.
        var defaultHero = roster?.Members.FirstOrDefault(member =>
            member.IsDefault &&
            member.IsEnabled &&
            !member.IsMissing &&
            !string.IsNullOrWhiteSpace(member.HeroId));

        if (defaultHero != null)
        {
            // FallbackSource only changes the reported label. "Special-Emergency-Team" in any
            // casing yields special-emergency-team, and any other value, null included, yields
            // system-default-hero.
            var heroSource = string.Equals(defaultHero.FallbackSource, "special-emergency-team", StringComparison.OrdinalIgnoreCase)
                ? "special-emergency-team"
                : "system-default-hero";
            return (scriptKey, defaultHero.ExecutorType, heroSource, defaultHero.HeroId, defaultHero.Name);
        }

        // No executable hero was found, so the executor type, id and name come back null and only
        // the script key is usable.
        return (scriptKey, null, "no-executable-hero", null, null);
    }
}

/// <summary>
/// 自动任务创建请求
/// </summary>
public class CreateAutoTaskSessionRequest
{
    [Required]
    public Guid ProjectId { get; set; }
    [Required]
    public string Title { get; set; } = string.Empty;
    /// <summary>
    /// PromptId also feeds script-key resolution. [Required] rejects an empty string by default, so
    /// the string.Empty initializer does not let a request through.
    /// </summary>
    [Required]
    public string PromptId { get; set; } = string.Empty;
    public string? Message { get; set; }
    public string? PresetId { get; set; }
    public string? RepositoryPath { get; set; }
    public List<Guid>? ProjectIds { get; set; }
    public bool NeedPush { get; set; } = false;
    public string? TargetBranchMode { get; set; }
    public string? TargetBranchName { get; set; }
    /// <summary>
    /// Optional, and passed alongside PromptId to HeroDungeonCatalog.ResolveAutoTaskScriptKey.
    /// </summary>
    public string? ScriptKey { get; set; }
    /// <summary>
    /// Optional. When set, it is compared case-insensitively with roster HeroIds before any
    /// fallback rule applies.
    /// </summary>
    public string? HeroId { get; set; }
}

/// <summary>
/// Version is an int and is 0 when not supplied, while GitProfile stays null unless supplied.
/// </summary>
public sealed class AutoComposeRuntimeContextMessage
{
    public int Version { get; set; }
    public AutoComposeGitProfileContext? GitProfile { get; set; }
}

public sealed class AutoComposeGitProfileContext
{
    public string Id { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string Email { get; set; } = string.Empty;
}

/// <summary>
/// ExecutorType and GitHubIssue are nullable, so an omitted value binds as null rather than as a
/// default provider or issue.
/// </summary>
public class CreateSessionRequest
{
    [Required]
    public string Title { get; set; } = string.Empty;
    public string? ChiefComplaint { get; set; }
    public string? OriginalChiefComplaint { get; set; }
    public string? Type { get; set; }
    [Required]
    public Guid ProjectId { get; set; }
    public bool EnableIndependentWorkspace { get; set; } = false;
    public string? BaseBranch { get; set; }
    public List<TargetRepositoryDto>? TargetRepositories { get; set; }
    public bool IsDefaultTitle { get; set; } = false;
    public AIProviderType? ExecutorType { get; set; }
    /// <summary>
    /// GitHub Issue 元数据（用于回写 AI 输出到 Issue 评论）
    /// </summary>
    public GitHubIssueMetadata? GitHubIssue { get; set; }
}

public class CreateChatSessionRequest
{
    [Required]
    public string Title { get; set; } = string.Empty;
    [Required]
    public Guid ProjectId { get; set; }
    /// <summary>
    /// Selected registered runner. Null uses PM mode for compatibility.
    /// </summary>
    public string? HeroId { get; set; }
    /// <summary>
    /// Nullable, so leaving it out binds as null.
    /// </summary>
    public AIProviderType? ExecutorType { get; set; }
}

/// <summary>
/// IssueNumber is a non-nullable int, so it binds as 0 when the field is absent, and the string
/// properties default to empty strings.
/// </summary>
public class GitHubIssueMetadata
{
    /// <summary>
    /// Issue 编号
    /// </summary>
    public int IssueNumber { get; set; }
    /// <summary>
    /// 仓库所有者（如 "octocat"）
    /// </summary>
    public string Owner { get; set; } = string.Empty;
    /// <summary>
    /// 仓库名称（如 "hello-world"）
    /// </summary>
    public string Repo { get; set; } = string.Empty;
    /// <summary>
    /// Issue 标题（冗余存储，避免重复获取）
    /// </summary>
    public string IssueTitle { get; set; } = string.Empty;
    /// <summary>
    /// Issue URL
    /// </summary>
    public string IssueUrl { get; set; } = string.Empty;
}

public class PostMessageRequest
{
    [Required]
    public string Content { get; set; } = string.Empty;
    /// <summary>
    /// Mode is a non-nullable enum, so a body without it binds to the enum's zero value. An omitted
    /// ExecutorType stays null.
    /// </summary>
    public MessageMode Mode { get; set; }
    public AIProviderType? ExecutorType { get; set; }
}

public class UpdateSessionRequest
{
    [Required]
    public string Title { get; set; } = string.Empty;
    public string? Description { get; set; }
    /// <summary>
    /// Status is nullable, so leaving it out binds as null instead of the enum's zero value.
    /// </summary>
    public SessionStatus? Status { get; set; }
    /// <summary>
    /// JSON-serialized SessionMetadata
    /// </summary>
    public string? Metadata { get; set; }
}

/// <summary>
/// 描述优化请求
/// </summary>
public class OptimizeDescriptionRequest
{
    /// <summary>
    /// Only Description is required. EnableMemoryOptimization defaults to true, so a body that
    /// leaves it out opts in.
    /// </summary>
    [Required]
    public string Description { get; set; } = string.Empty;

    /// <summary>
    /// 是否启用记忆优化（使用记忆库增强上下文）
    /// 默认为 true
    /// </summary>
    public bool EnableMemoryOptimization { get; set; } = true;

    /// <summary>
    /// 是否为默认标题
    /// </summary>
    public bool IsDefaultTitle { get; set; } = false;

    /// <summary>
    /// 优化方向（如"简洁"、"详细"、"正式"等）
    /// </summary>
    public string? OptimizationDirection { get; set; }
}

/// <summary>
/// 取消会话响应 DTO
/// </summary>
public class CancelSessionResponseDto
{
    /// <summary>
    /// 会话ID
    /// </summary>
    public string SessionId { get; set; } = string.Empty;

    /// <summary>
    /// 会话状态
    /// </summary>
    public string Status { get; set; } = string.Empty;

    /// <summary>
    /// 取消时间
    /// </summary>
    public DateTime CancelledAt { get; set; } = DateTime.UtcNow;
}

/// <summary>
/// 在VSCode中打开项目的响应 DTO
/// </summary>
public class OpenInVsCodeResponseDto
{
    /// <summary>
    /// 操作结果消息
    /// </summary>
    public string Message { get; set; } = string.Empty;

    /// <summary>
    /// 项目路径
    /// </summary>
    public string ProjectPath { get; set; } = string.Empty;
}

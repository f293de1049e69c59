using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Text.Json;
using CalsaBex.Application.DTOs;
using CalsaBex.Models;

namespace CalsaBex.Application.Contracts.Sessions;

/// <summary>
/// Request for a task session; only Title and ProjectId are required, and every other target field
/// is optional.
/// </summary>
public class CreateCalreroTaskSessionRequest
{
    [Required]
    public string Title { get; set; } = string.Empty;

    public bool IsDefaultTitle { get; set; }

    /// <summary>
    /// Required does not reject an empty Guid, because a non-nullable Guid always has a value.
    /// </summary>
    [Required]
    public Guid ProjectId { get; set; }

    public string? PromptId { get; set; }

    public string? Message { get; set; }

    public List<SessionMessageImageRefDto>? DraftImageRefs { get; set; }

    /// <summary>
    /// 外部项目本地仓库路径。
    /// </summary>
    public string? RepositoryPath { get; set; }

    /// <summary>
    /// 目标维度：project（外部项目）、skill 或 sub-lifecycle。
    /// </summary>
    public string? TargetType { get; set; }

    /// <summary>
    /// 单一 Vault 目标。
    /// </summary>
    public string? VaultId { get; set; }

    /// <summary>
    /// Vault 输出目标。
    /// </summary>
    public string? OutputVaultId { get; set; }

    /// <summary>
    /// Vault 参考资料目标。
    /// </summary>
    public List<string>? ReferenceVaultIds { get; set; }

    /// <summary>
    /// Vault 可编辑目标。
    /// </summary>
    public List<string>? EditableVaultIds { get; set; }

    /// <summary>
    /// 外部项目只读参考目标。
    /// </summary>
    public List<TargetProjectReferenceDto>? TargetProjects { get; set; }

    /// <summary>
    /// 创作方向。
    /// </summary>
    public string? ResearchDirection { get; set; }

    /// <summary>
    /// IntelligenceTaskPresetId。
    /// </summary>
    public string? PresetTaskId { get; set; }

    /// <summary>
    /// PCode Web 当前显示语言。
    /// </summary>
    public string? PresetTaskLocale { get; set; }

    /// <summary>
    /// 小管家动态任务表单。
    /// </summary>
    public JsonElement? PresetTaskInput { get; set; }

    /// <summary>
    /// 仓库 URL 列表（任务类型使用）。
    /// </summary>
    public List<string>? RepositoryUrls { get; set; }

    /// <summary>
    /// 引用的外部项目 ID 列表（任务类型使用）。
    /// </summary>
    public List<Guid>? ProjectIds { get; set; }

    /// <summary>
    /// 是否需要推送（任务类型使用）。
    /// </summary>
    public bool NeedPush { get; set; }

    /// <summary>
    /// 推送前是否先拉取远端分支进行 rebase 合并（默认 false）。
    /// </summary>
    public bool? PullRebaseBeforePush { get; set; }

    /// <summary>
    /// 目标仓库分支模式：origin-default、existing、create（任务类型使用）。
    /// </summary>
    public string? TargetBranchMode { get; set; }

    /// <summary>
    /// 目标分支名称（existing / create 模式使用）。
    /// </summary>
    public string? TargetBranchName { get; set; }

    /// <summary>
    /// 脚本引用 Key。
    /// </summary>
    public string? ScriptKey { get; set; }

    /// <summary>
    /// 当前会话指定的 Hero ID。
    /// </summary>
    public string? HeroId { get; set; }

    /// <summary>
    /// 当前会话指定的 Hero 展示名称快照。
    /// </summary>
    public string? HeroName { get; set; }

    /// <summary>
    /// Hero 选择来源。
    /// </summary>
    public string? HeroSelectionMode { get; set; }
}

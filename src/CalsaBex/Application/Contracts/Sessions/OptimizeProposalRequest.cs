/*
 * Carries a request to optimize a proposal. It has a required description, plus optional language,
 * direction, replacement title and original requirement, and scenario settings.
 */
using System.ComponentModel.DataAnnotations;
using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Application.Contracts.Sessions;

/// <summary>
/// 提案优化请求
/// </summary>
public class OptimizeProposalRequest
{
    /// <summary>
    /// 优化方向
    /// </summary>
    [Required]
    public string Description { get; set; } = string.Empty;

    public string? ProposalContentLanguage { get; set; }

    public string? OptimizationDirection { get; set; }

    /// <summary>
    /// 更新后的标题（可选）
    /// </summary>
    public string? Title { get; set; }

    /// <summary>
    /// A plain bool, so leaving it out reads as false.
    /// </summary>
    public bool IsDefaultTitle { get; set; }

    /// <summary>
    /// 更新后的原始需求（可选）
    /// </summary>
    public string? OriginalChiefComplaint { get; set; }

    public ProposalOptimizationScenarioSettingsDto? ScenarioSettings { get; set; }
}

using System;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace CalsaBex.Application.Contracts.Dto;

/// <summary>
/// 修正提案名稱的請求模型
/// </summary>
public class CorrectProposalNameRequestDto
{
    /// <summary>
    /// 新的提案名稱
    /// </summary>
    [Required]
    [JsonPropertyName("newProposalName")]
    public required string NewProposalName { get; set; }

    /// <summary>
    /// 修正方式
    /// </summary>
    [Required]
    [JsonPropertyName("correctionMethod")]
    public CorrectionMethodDto CorrectionMethod { get; set; }
}

/// <summary>
/// 修正提案名稱的回應模型
/// </summary>
public class CorrectProposalNameResponseDto
{
    /// <summary>
    /// 主題 UUID
    /// </summary>
    [JsonPropertyName("sessionId")]
    public Guid SessionId { get; set; }

    /// <summary>
    /// 原始提案名稱
    /// </summary>
    [JsonPropertyName("oldProposalName")]
    public string? OldProposalName { get; set; }

    /// <summary>
    /// 新的提案名稱
    /// </summary>
    [JsonPropertyName("newProposalName")]
    public required string NewProposalName { get; set; }

    /// <summary>
    /// 修正時間戳
    /// </summary>
    [JsonPropertyName("correctedAt")]
    public DateTime CorrectedAt { get; set; }
}

using System.Text.Json.Serialization;

namespace CalsaBex.DomainServices.Models;

/// <summary>
/// 校验结果 DTO，用于存储 IntegrityAuditor 的校验结果
/// </summary>
public class ValidationResult
{
    /// <summary>
    /// 校验是否通过
    /// </summary>
    [JsonPropertyName("isValid")]
    public bool IsValid { get; set; }

    /// <summary>
    /// 缺失的文件列表（相对路径）
    /// </summary>
    [JsonPropertyName("missingFiles")]
    public List<string> MissingFiles { get; set; } = new();

    /// <summary>
    /// 存在的文件列表（相对路径）
    /// </summary>
    [JsonPropertyName("existingFiles")]
    public List<string> ExistingFiles { get; set; } = new();

    /// <summary>
    /// 校验时的方案名称
    /// </summary>
    [JsonPropertyName("proposalName")]
    public required string ProposalName { get; set; }

    /// <summary>
    /// JIT 扫描建议的文件夹名称（当 proposalName 不存在时，从 bookContentPath 路径推断）
    /// </summary>
    [JsonPropertyName("suggestedFolderName")]
    public string? SuggestedFolderName { get; set; }

    /// <summary>
    /// 校验时间
    /// </summary>
    [JsonPropertyName("validatedAt")]
    public DateTime ValidatedAt { get; set; } = DateTime.UtcNow;

    /// <summary>
    /// 错误详情（如果校验过程出错）
    /// </summary>
    [JsonPropertyName("errorDetails")]
    public string? ErrorDetails { get; set; }
}

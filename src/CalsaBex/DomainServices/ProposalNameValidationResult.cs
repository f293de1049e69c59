using System;
using System.Text.Json.Serialization;
using Orleans;
using CalsaBex.Models;

namespace CalsaBex.DomainServices;

/// <summary>
/// 提案名称校验结果
/// </summary>
public class ProposalNameValidationResult
{
    /// <summary>
    /// 校验通过
    /// </summary>
    public bool IsValid { get; set; }

    /// <summary>
    /// 错误消息（如果校验失败）
    /// </summary>
    public string? ErrorMessage { get; set; }

    /// <summary>
    /// 具体错误代码（用于区分是格式问题还是重名问题）
    /// </summary>
    public ProposalNameValidationError? ErrorCode { get; set; }

    /// <summary>
    /// 创建校验通过结果
    /// </summary>
    public static ProposalNameValidationResult Success()
    {
        // Success leaves both ErrorCode and ErrorMessage null, so callers should branch on
        // IsValid, not on whether ErrorCode has a value.
        return new ProposalNameValidationResult { IsValid = true };
    }

    /// <summary>
    /// 创建校验失败结果
    /// </summary>
    public static ProposalNameValidationResult Failure(ProposalNameValidationError errorCode, string message)
    {
        // Every failure carries both a code and a message. The code lets callers tell a format
        // problem from a duplicate name without parsing the message text, which may change
        // wording.
        return new ProposalNameValidationResult
        {
            IsValid = false,
            ErrorCode = errorCode,
            ErrorMessage = message
        };
    }
}

/// <summary>
/// OpenSpec 校验执行结果
/// </summary>
public class OpenspecValidationResultDto
{
    /// <summary>
    /// 是否通过校验
    /// </summary>
    [JsonPropertyName("isValid")]
    public bool IsValid { get; set; }

    /// <summary>
    /// 校验详情
    /// </summary>
    [JsonPropertyName("checks")]
    public System.Collections.Generic.List<ValidationCheckDto> Checks { get; set; } = [];
}

/// <summary>
/// 单项校验检查
/// </summary>
public class ValidationCheckDto
{
    /// <summary>
    /// 检查项名称
    /// </summary>
    [JsonPropertyName("name")]
    public required string Name { get; set; }

    /// <summary>
    /// 校验结果状态
    /// </summary>
    [JsonPropertyName("status")]
    public ValidationCheckStatus Status { get; set; }

    /// <summary>
    /// 失败原因或成功提示
    /// </summary>
    [JsonPropertyName("message")]
    public string? Message { get; set; }
}

/// <summary>
/// 提案名称纠正所需的最小会话快照。
/// </summary>
[GenerateSerializer]
[Alias("PCode.DomainServices.ProposalNameCorrectionSessionSnapshot")]
public sealed class ProposalNameCorrectionSessionSnapshot
{
    /// <summary>
    /// 会话 ID。
    /// </summary>
    [Id(0)]
    public required SessionId SessionId { get; init; }

    /// <summary>
    /// 所属项目 ID。
    /// </summary>
    [Id(1)]
    public required ProjectId ProjectId { get; init; }

    /// <summary>
    /// 会话类型。
    /// </summary>
    [Id(2)]
    public required SessionType Type { get; init; }

    /// <summary>
    /// 当前提案名称。
    /// </summary>
    [Id(3)]
    public string? ProposalName { get; init; }
}

namespace CalsaBex.Models.License;

/// <summary>
/// 许可证验证结果
/// </summary>
public record LicenseValidationResult
{
    /// <summary>
    /// 是否验证通过
    /// </summary>
    public bool IsValid { get; init; }

    /// <summary>
    /// 许可证 ID
    /// </summary>
    public string? LicenseId { get; init; }

    /// <summary>
    /// 许可证密钥
    /// </summary>
    public string LicenseKey { get; init; } = string.Empty;

    /// <summary>
    /// 过期时间（null 表示永久有效）
    /// </summary>
    public DateTime? ExpiryDate { get; init; }

    /// <summary>
    /// 最大并发会话数
    /// </summary>
    public int MaxSessions { get; init; }

    /// <summary>
    /// 功能列表
    /// </summary>
    public List<string> Features { get; init; } = new();

    /// <summary>
    /// 用户 ID
    /// </summary>
    public string? UserId { get; init; }

    /// <summary>
    /// 错误消息（验证失败时）
    /// </summary>
    public string? ErrorMessage { get; init; }

    /// <summary>
    /// 错误代码（验证失败时）
    /// </summary>
    public LicenseValidationErrorCode? ErrorCode { get; init; }

    /// <summary>
    /// 创建成功的验证结果
    /// </summary>
    public static LicenseValidationResult Success(
        string licenseId,
        string licenseKey,
        DateTime? expiryDate,
        int maxSessions,
        List<string> features,
        string? userId = null)
    {
        // Success leaves ErrorMessage and ErrorCode null, so a non-null ErrorCode only comes from
        // Failure.
        return new LicenseValidationResult
        {
            IsValid = true,
            LicenseId = licenseId,
            LicenseKey = licenseKey,
            ExpiryDate = expiryDate,
            MaxSessions = maxSessions,
            Features = features,
            UserId = userId
        };
    }

    /// <summary>
    /// 创建失败的验证结果
    /// </summary>
    public static LicenseValidationResult Failure(string errorMessage, LicenseValidationErrorCode errorCode)
    {
        // Failure keeps the defaults: empty LicenseKey, empty Features, zero MaxSessions and null
        // ExpiryDate. Check IsValid first, because a null ExpiryDate here does not mean a
        // permanent license.
        return new LicenseValidationResult
        {
            IsValid = false,
            ErrorMessage = errorMessage,
            ErrorCode = errorCode
        };
    }
}

/// <summary>
/// 验证错误代码
/// </summary>
public enum LicenseValidationErrorCode
{
    /// <summary>
    /// Members have no explicit values, so their numbers follow declaration order; new codes belong
    /// at the end.
    /// </summary>
    InvalidKey,
    Expired,
    Revoked,
    MaxActivationsReached,
    ServerUnavailable,
    Unknown
}

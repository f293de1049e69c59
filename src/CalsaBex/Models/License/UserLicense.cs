/*
 * Keeps a locally stored license record whose setters are private, so state changes only through
 * the constructors and methods below. Status is a plain string set to "Active", "Revoked" or
 * "Expired". IsValid checks it together with ExpiresAt against the current UTC clock, but only
 * UpdateValidation writes an expiry back into Status. Features is held as JSON text, written by
 * the public constructor and UpdateFeatures and read by GetFeatures, and each state-changing
 * method refreshes UpdatedAt.
 */
using System.ComponentModel.DataAnnotations;

namespace CalsaBex.Models.License;

/// <summary>
/// 用户许可证（存储在本地数据库）
/// </summary>
public class UserLicense
{
    /// <summary>
    /// 许可证 ID（主键）
    /// </summary>
    [Required]
    public Guid Id { get; private set; }

    /// <summary>
    /// 用户 ID
    /// </summary>
    [Required]
    [MaxLength(450)]
    public string UserId { get; private set; } = string.Empty;

    /// <summary>
    /// 许可证密钥
    /// </summary>
    [Required]
    [MaxLength(256)]
    public string LicenseKey { get; private set; } = string.Empty;

    /// <summary>
    /// 许可证类型
    /// </summary>
    [Required]
    [MaxLength(50)]
    public string LicenseType { get; private set; } = "Free";

    /// <summary>
    /// 功能列表（JSON 序列化存储）
    /// </summary>
    public string? Features { get; private set; }

    /// <summary>
    /// 最大会话数
    /// </summary>
    public int MaxSessions { get; private set; }

    /// <summary>
    /// 过期时间（null 表示永久有效）
    /// </summary>
    public DateTime? ExpiresAt { get; private set; }

    /// <summary>
    /// 状态（Active/Expired/Revoked）
    /// </summary>
    [Required]
    [MaxLength(50)]
    public string Status { get; private set; } = "Active";

    /// <summary>
    /// 最后验证时间（UTC）
    /// </summary>
    public DateTime ValidatedAt { get; private set; }

    /// <summary>
    /// 激活历史记录
    /// </summary>
    public List<LicenseActivationHistory> ActivationHistory { get; private set; } = new();

    /// <summary>
    /// 创建时间（UTC）
    /// </summary>
    public DateTime CreatedAt { get; private set; }

    /// <summary>
    /// 更新时间（UTC）
    /// </summary>
    public DateTime UpdatedAt { get; private set; }

    /// <summary>
    /// EF Core 私有构造函数
    /// </summary>
    private UserLicense() { }

    /// <summary>
    /// 公共构造函数（用于创建新许可证）
    /// </summary>
    public UserLicense(
        Guid id,
        string userId,
        string licenseKey,
        string licenseType,
        int maxSessions,
        DateTime? expiresAt,
        List<string>? features = null)
    {
        Id = id;
        UserId = userId;
        LicenseKey = licenseKey;
        LicenseType = licenseType;
        MaxSessions = maxSessions;
        ExpiresAt = expiresAt;
        // Status starts as "Active" even when expiresAt is already past, so such a license fails
        // IsValid but keeps "Active" until UpdateValidation runs.
        Status = "Active";
        // A null list stays null while an empty list becomes "[]"; GetFeatures returns an empty
        // list for both.
        Features = features != null ? System.Text.Json.JsonSerializer.Serialize(features) : null;
        ValidatedAt = DateTime.UtcNow;
        CreatedAt = DateTime.UtcNow;
        UpdatedAt = DateTime.UtcNow;
    }

    /// <summary>
    /// 检查许可证是否有效
    /// </summary>
    public bool IsValid()
    {
        // 检查状态
        if (Status != "Active")
            return false;

        // 检查过期时间
        if (ExpiresAt.HasValue && ExpiresAt.Value < DateTime.UtcNow)
            return false;

        // The comparison is strict, so a license whose ExpiresAt equals the current instant still
        // passes, and a null ExpiresAt never expires.
        return true;
    }

    /// <summary>
    /// 更新验证时间
    /// </summary>
    public void UpdateValidation()
    {
        ValidatedAt = DateTime.UtcNow;
        UpdatedAt = DateTime.UtcNow;

        // 检查是否过期
        if (ExpiresAt.HasValue && ExpiresAt.Value < DateTime.UtcNow)
        {
            // Status is not checked first, so a Revoked license past its date is also overwritten
            // to Expired.
            Status = "Expired";
        }
    }

    /// <summary>
    /// 撤销许可证
    /// </summary>
    public void Revoke()
    {
        Status = "Revoked";
        UpdatedAt = DateTime.UtcNow;
    }

    /// <summary>
    /// 重新激活许可证
    /// </summary>
    public void Reactivate()
    {
        // Expiry is checked before anything changes, so a throw leaves Status and UpdatedAt as
        // they were.
        if (ExpiresAt.HasValue && ExpiresAt.Value < DateTime.UtcNow)
        {
            throw new InvalidOperationException("Cannot reactivate an expired license");
        }

        Status = "Active";
        UpdatedAt = DateTime.UtcNow;
    }

    /// <summary>
    /// 获取功能列表
    /// </summary>
    public List<string> GetFeatures()
    {
        if (string.IsNullOrEmpty(Features))
            return new List<string>();

        try
        {
            // Deserialize yields null for the JSON text "null", hence the fallback.
            return System.Text.Json.JsonSerializer.Deserialize<List<string>>(Features) ?? new List<string>();
        }
        catch
        {
            // Malformed JSON is swallowed and reads as no features.
            return new List<string>();
        }
    }

    /// <summary>
    /// 更新功能列表
    /// </summary>
    public void UpdateFeatures(List<string> features)
    {
        // A null argument serializes to the text "null", which GetFeatures reads back as an empty
        // list.
        Features = System.Text.Json.JsonSerializer.Serialize(features);
        UpdatedAt = DateTime.UtcNow;
    }
}

using Orleans;
using System;

namespace CalsaBex.Orleans;

/// <summary>
/// DLC Access State Grain 接口
/// 负责单个用户的 DLC 认证状态管理，每用户一个实例
/// 使用 userId 作为主键
/// </summary>
[Alias("PCode.Orleans.IDlcAccessStateGrain")]
public interface IDlcAccessStateGrain : IGrainWithStringKey
{
       /// <summary>
       /// 刷新认证信息
       /// </summary>
       /// <param name="endpoint">DLC 节点端点 URL</param>
       /// <returns>刷新结果</returns>
       Task<DlcRefreshAccessResult> RefreshAccessAsync(string endpoint);
}

/// <summary>
/// DLC 刷新认证操作结果
/// </summary>
[GenerateSerializer]
public record DlcRefreshAccessResult
{
    /// <summary>
    /// 是否成功
    /// </summary>
    [Id(0)]
    public bool Success { get; init; }

    /// <summary>
    /// 消息
    /// </summary>
    [Id(1)]
    public string Message { get; init; } = string.Empty;

    /// <summary>
    /// (可选) 刷新完成的 DLC JWT 令牌
    /// </summary>
    [Id(2)]
    public string? Token { get; init; }

    /// <summary>
    /// (可选) 令牌过期时间
    /// </summary>
    [Id(3)]
    public DateTime? ExpiresAt { get; init; }

    /// <summary>
    /// 创建成功结果
    /// </summary>
    /// <param name="token">刷新后的令牌</param>
    /// <param name="expiresAt">令牌过期时间</param>
    /// <returns>成功结果</returns>
    public static DlcRefreshAccessResult CreateSuccess(string token, DateTime? expiresAt) =>
        new() { Success = true, Token = token, ExpiresAt = expiresAt };

    /// <summary>
    /// 创建失败结果
    /// </summary>
    /// <param name="message">失败消息</param>
    /// <returns>失败结果</returns>
    public static DlcRefreshAccessResult CreateFailure(string message) =>
        new() { Success = false, Message = message };

    /// <summary>
    /// 创建失败结果（带可选令牌）
    /// </summary>
    /// <param name="message">失败消息</param>
    /// <param name="token">可选令牌</param>
    /// <returns>失败结果</returns>
    public static DlcRefreshAccessResult CreateFailure(string message, string? token) =>
        new() { Success = false, Message = message, Token = token };
}

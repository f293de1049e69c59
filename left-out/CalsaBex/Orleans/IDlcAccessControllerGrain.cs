using Orleans;

namespace CalsaBex.Orleans;

/// <summary>
/// DLC Access Controller Grain 接口
/// 负责全局 DLC 节点认证信息管理，全局唯一实例
/// 使用固定主键 "dlc-access-controller" 确保全局唯一
/// </summary>
[Alias("PCode.Orleans.IDlcAccessControllerGrain")]
public interface IDlcAccessControllerGrain : IGrainWithStringKey
{
    /// <summary>
    /// 获取当前 DLC 节点认证信息
    /// </summary>
    /// <returns>认证信息，如果未认证则返回 null</returns>
    Task<DlcAccessInfoDto?> GetAccessInfoAsync();

    /// <summary>
    /// 设置 DLC 节点认证信息
    /// </summary>
    /// <param name="accessInfo">认证信息</param>
    /// <returns>操作结果</returns>
    Task<DlcAccessOperationResult> SetAccessInfoAsync(DlcAccessInfoDto accessInfo);

    /// <summary>
    /// 清除 DLC 节点认证信息
    /// </summary>
    /// <returns>操作结果</returns>
    Task<DlcAccessOperationResult> ClearAccessInfoAsync();

    /// <summary>
    /// 验证认证令牌是否有效
    /// </summary>
    /// <param name="token">认证令牌</param>
    /// <returns>验证结果</returns>
    Task<DlcTokenValidationResult> ValidateTokenAsync(string token);
}

/// <summary>
/// DLC 访问操作结果
/// </summary>
[GenerateSerializer]
public record DlcAccessOperationResult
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
    /// 创建成功结果
    /// </summary>
    /// <param name="message">成功消息</param>
    /// <returns>成功结果</returns>
    public static DlcAccessOperationResult CreateSuccess(string message) =>
        new() { Success = true, Message = message };

    /// <summary>
    /// 创建失败结果
    /// </summary>
    /// <param name="message">失败消息</param>
    /// <returns>失败结果</returns>
    public static DlcAccessOperationResult CreateFailure(string message) =>
        new() { Success = false, Message = message };
}

/// <summary>
/// DLC 令牌验证结果
/// </summary>
[GenerateSerializer]
public record DlcTokenValidationResult
{
    /// <summary>
    /// 是否有效
    /// </summary>
    [Id(0)]
    public bool IsValid { get; init; }

    /// <summary>
    /// 错误消息
    /// </summary>
    [Id(1)]
    public string ErrorMessage { get; init; } = string.Empty;

    /// <summary>
    /// 创建成功结果
    /// </summary>
    /// <returns>成功结果</returns>
    public static DlcTokenValidationResult CreateSuccess() =>
        new() { IsValid = true, ErrorMessage = string.Empty };

    /// <summary>
    /// 创建失败结果
    /// </summary>
    /// <param name="errorMessage">错误消息</param>
    /// <returns>失败结果</returns>
    public static DlcTokenValidationResult CreateFailure(string errorMessage) =>
        new() { IsValid = false, ErrorMessage = errorMessage };
}

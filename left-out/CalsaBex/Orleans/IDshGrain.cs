using Orleans;
using Orleans.Concurrency;

namespace CalsaBex.Orleans;

/// <summary>
/// DSH Grain 接口
/// 负责 DSH 会话级执行任务的生命周期管理
/// 每个 sessionId 对应一个独立的 Grain 实例
/// </summary>
[Alias("PCode.Orleans.IDshGrain")]
public interface IDshGrain : IGrainWithStringKey
{
    /// <summary>
    /// 执行 Command 任务并返回流式响应
    /// </summary>
    /// <param name="sessionId">会话 ID</param>
    /// <param name="projectPath">项目路径</param>
    /// <param name="command">执行指令</param>
    /// <param name="model">模型 ID（可选）</param>
    /// <param name="additionalRoleInfo">附加角色信息字典（可选）</param>
    /// <param name="cancellationToken">取消令牌</param>
    /// <returns>流式响应</returns>
    [ResponseTimeout("02:00:00")]
    IAsyncEnumerable<DshResponse> ExecuteCommandStreamAsync(
        string sessionId,
        string projectPath,
        string command,
        string? model,
        Dictionary<string, string>? additionalRoleInfo,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// 执行 RunEdit 任务（一次性操作，内部创建进度流）并返回流式响应
    /// </summary>
    /// <param name="sessionId">会话 ID</param>
    /// <param name="projectPath">项目路径（项目主目录）</param>
    /// <param name="command">执行指令</param>
    /// <param name="model">模型 ID（可选）</param>
    /// <param name="additionalRoleInfo">附加角色信息字典（可选）</param>
    /// <param name="cancellationToken">取消令牌</param>
    /// <returns>流式响应</returns>
    [ResponseTimeout("02:00:00")]
    IAsyncEnumerable<DshResponse> RunEditAsync(
        string sessionId,
        string projectPath,
        string command,
        string? model,
        Dictionary<string, string>? additionalRoleInfo,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// 取消当前正在运行的 DSH 任务
    /// </summary>
    [OneWay]
    [AlwaysInterleave]
    Task CancelAsync();
}

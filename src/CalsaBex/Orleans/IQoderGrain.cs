using Orleans;
using Orleans.Concurrency;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace CalsaBex.Orleans;

/// <summary>
/// Qoder CLI Grain 接口 - 提供基于 Orleans 的 Qoder CLI 无状态执行能力
/// </summary>
/// <remarks>
/// 立场定义：
/// - Qoder 是无状态路由 Grain：不持有会话级状态，所有会话状态（SessionId、MessageId、进度等）通过方法参数传入
/// - Qoder Grain 是请求路由转发器：接收编辑请求（带会话上下文）→ 处理 → 返回结果，不持久化状态
/// - 会话级状态管理由调用方（如 SessionGrain）负责，Qoder Grain 只负责执行
///
/// 真相落点：
/// - 命令执行流：ExecuteCommandStreamAsync 负责无状态转发
/// - 取消执行：CancelAsync 负责停止当前执行
/// </remarks>
[Alias("CalsaBex.Orleans.IQoderGrain")]
public interface IQoderGrain : IGrainWithStringKey
{
    /// <summary>
    /// 执行指定命令 - 流式响应方式
    /// </summary>
    /// <param name="command">执行的命令</param>
    /// <param name="heroId">当前执行使用的 Hero 标识；为空时回退到 Grain key。</param>
    /// <param name="executionMessageId">当前执行使用的用户消息 ID；为 null 时自动生成。</param>
    /// <param name="systemMessage">系统消息</param>
    /// <param name="requestSettings">请求级模型配置覆盖</param>
    /// <param name="token">取消令牌</param>
    /// <returns>异步流式 Qoder 响应</returns>
    [Alias("ExecuteCommandStreamAsync")]
    [ResponseTimeout("02:00:00")]
    IAsyncEnumerable<QoderResponse> ExecuteCommandStreamAsync(
        string command,
        string heroId = null,
        string executionMessageId = null,
        string systemMessage = null,
        Dictionary<string, string> requestSettings = null,
        CancellationToken token = default);

    /// <summary>
    /// 通过 Qoder CLI 执行编辑任务 - 流式响应方式
    /// </summary>
    [Alias("RunEditAsync")]
    [ResponseTimeout("02:00:00")]
    IAsyncEnumerable<QoderResponse> RunEditAsync(
        string command,
        string heroId = null,
        string executionMessageId = null,
        string systemMessage = null,
        Dictionary<string, string> requestSettings = null,
        CancellationToken token = default);

    /// <summary>
    /// 停止当前 Qoder 执行（不受单线程约束，可并发调用）
    /// </summary>
    [Alias("CancelAsync")]
    [OneWay]
    [AlwaysInterleave]
    Task CancelAsync();
}

using System.Threading.Tasks;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Models;
using Orleans;

namespace CalsaBex.Orleans;

/// <summary>
/// Proposal 名称与描述优化 Grain 接口
/// 负责将 Proposal 名称与描述一次性优化为统一结果的纯无状态路由入口
/// Grain Key 设计：使用 SessionId 保证同一 Session 的 Proposal 优化串行，不同 Session 可并发。
/// </summary>
/// <remarks>
/// 真相落点：
/// - Proposal 绑定 formatter：当前 session stage 的 formatter 与 executor 快照 - languages/proposal.yaml
/// - Proposal 优化 Grain：纯无状态路由，所有输入由方法参数传入
/// </remarks>
[Alias("CalsaBex.Orleans.IProposalDescriptionGrain")]
public interface IProposalDescriptionGrain : IGrainWithStringKey, IResettableGrain
{
    /// <summary>
    /// 使用当前 session stage 绑定的 Proposal formatter 与 executor 快照统一优化名称与描述。
    /// </summary>
    /// <param name="sessionId">会话 ID（用于解析 formatter 与 executor 快照 - languages/proposal.yaml）</param>
    /// <param name="request">名称优化请求 DTO</param>
    /// <param name="correlationId">Session 级关联 ID，用于生命周期日志追踪</param>
    /// <param name="source">触发来源：initial 或 manual，用于生命周期日志 - languages/ux.yaml</param>
    /// <returns>名称与描述优化响应 DTO</returns>
    [Alias("OptimizeProposalBundleAsync")]
    [ResponseTimeout("02:00:00")]
    Task<ProposalOptimizationBundleResponseDto> OptimizeProposalBundleAsync(
        SessionId sessionId,
        ProposalOptimizationBundleRequestDto request,
        string correlationId,
        string source = "manual");
}

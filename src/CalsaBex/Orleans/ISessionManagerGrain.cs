using System.Threading.Tasks;
using Orleans;
using Orleans.Concurrency;
using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Orleans;

/// <summary>
/// Session 管理器 Grain 接口 - 负责会话初始化和创建
/// </summary>
/// <remarks>
/// 真相落点：SessionId 初始化 - bookkeeping/2026-04-09-session-id-initialize-simplification-proposal.md
/// - Session 创建：CreateSessionAsync 方法负责会话初始化
/// - 配置管理：iflow Grain 已移除，配置统一由具体 Grain 自行管理
///
/// 功能流程体：会话生命周期管理 - openspec/specs/session-lifecycle/spec.md
/// - 会话初始化：创建新的 Session Grain 实例
/// - 会话路由：将请求路由到相应的 Session Grain
/// - 配置统一：不再从 AppSettings 获取敏感配置
///
/// 详见：openspec/specs/session-lifecycle/spec.md
/// 详见：bookkeeping/2026-04-09-session-id-initialize-simplification-proposal.md
/// </remarks>
[Alias("CalsaBex.Orleans.ISessionManagerGrain")]
public interface ISessionManagerGrain : IGrainWithStringKey, IResettableGrain
{
    /// <summary>
    /// 创建新会话
    /// </summary>
    [Alias("CreateSessionAsync")]
    Task<SessionCreationResult> CreateSessionAsync(SessionCreateCommand command);

    /// <summary>
    /// 创建 Chat 模式会话（纯侧栏聊天，无 Proposal）。
    /// 返回 SessionId 供 Orleans Client 使用。会话以 EnableHeroIdleEvolution=false 初始化：
    /// 用户可选是否开启闲置进化，未开启时空闲不会触发 OpenSpec 归档和提案生成。
    /// </summary>
    [Alias("CreateChatSessionAsync")]
    Task<ChatSessionCreateResult> CreateChatSessionAsync(ChatSessionCreateCommand command);

    /// <summary>
    /// 从 git 历史创建 Proposal 会话
    /// </summary>
    [Alias("ImportProposalSessionsAsync")]
    Task<ProposalImportResult> ImportProposalSessionsAsync(ProposalImportCommand command);

    /// <summary>
    /// Prepares the context for a Calrero task. AlwaysInterleave lets it run while CreateSessionAsync,
    /// ImportProposalSessionsAsync or an overclock activation on this manager is still awaiting, so
    /// it must not depend on those calls having finished. Results come back as a result object.
    /// </summary>
    [Alias("PrepareCalreroTaskContextAsync")]
    [AlwaysInterleave]
    Task<CalreroTaskContextResult> PrepareCalreroTaskContextAsync(CalreroTaskContextCommand command);

    /// <summary>
    /// 查询超频全局状态与当前计数基线。
    /// 状态订阅与激活/重激活的系统广播共用同一快照，避免已计数会话误显示为可激活。
    /// </summary>
    [Alias("GetConcurrencyOverclockStateAsync")]
    [AlwaysInterleave]
    Task<ConcurrencyOverclockStateDto> GetConcurrencyOverclockStateAsync();

    /// <summary>
    /// 用户主动发起超频激活。
    /// </summary>
    [Alias("TryActivateConcurrencyOverclockAsync")]
    Task<ConcurrencyOverclockTriggerResultDto> TryActivateConcurrencyOverclockAsync(ConcurrencyOverclockActivationCommandDto command);

    /// <summary>
    /// Silo 启动时确保 foreground Grain 与 Dispatcher 已激活（预热）。
    /// 改为显式 warmup，移除原 ActivateAsync 以回避竞争条件。
    /// </summary>
    [Alias("EnsureActivatedAsync")]
    Task EnsureActivatedAsync();
}

namespace CalsaBex.Models;

using Orleans;

/// <summary>
/// Proposal会话状态
/// </summary>
/// <remarks>
/// 用于管理 Proposal 生命周期的状态机：
/// Drafting(草稿) → Archived(归档)
///
/// 生命周期:
/// 1. Drafting - 需求分析阶段，Commander 对话、收集需求
/// 2. Archived - 归档状态，数据一次性传入 Proposal-Archive 服务
/// </remarks>
[GenerateSerializer]
public enum SessionStatus
{
    /// <summary>
    /// Init - 初始化状态（该状态废弃）
    /// Session会与Hero一一绑定，建立时默认为Drafting，当Hero-sdk的local引擎完整支持时，补充onSessionCreated进行Command-Commander直接进行提问
    /// </summary>
    Init = 0,

    /// <summary>
    /// 已完成
    /// </summary>
    Completed = 1,

    /// <summary>
    /// 已归档 - 可以通过 Session绑定的Hero的Task服务进行恢复
    /// </summary>
    Archived = 2,

    /// <summary>
    /// 草稿阶段 - Hero需求分析中，需要和Commander详细讨论提问，提出问题
    /// </summary>
    Drafting = 3,

    /// <summary>
    /// 执行完成 - 当Hero-execute完整执行完毕后，返回会话对象给Commander，做好接收任务，录入task列表，准备Execute的环境处理
    /// </summary>
    ExecutionCompleted = 4,

    /// <summary>
    /// 优化提炼阶段 - 用于将execution失败，留下的debugLog进行利用。将debug日志priority级别高的，优先提炼为constitution补充，并为下一次execution提供优化过的业务需求
    /// </summary>
    Optimizing = 5,

    /// <summary>
    /// 规格合成阶段 - openspec合成过程
    /// </summary>
    Openspecing = 6,

    /// <summary>
    /// 规格确认阶段 - openspec-review，transaction meta推进，openspec强覆盖
    /// </summary>
    Reviewing = 7,

    /// <summary>
    /// 执行地 - openspec-task的执行过程
    /// </summary>
    Executing = 8,

    /// <summary>
    /// 归档中 - Archive
    /// </summary>
    Archiving = 9,

    /// <summary>
    /// 等待回复 - 会话等待用户输入
    /// </summary>
    WaitingForReply = 10,

    /// <summary>
    /// Deleted - the session was removed from the lists
    /// </summary>
    Deleted = 12,

    /// <summary>
    /// Active - the proposal is being worked on
    /// </summary>
    Active = 17,

    /// <summary>
    /// Proposal optimized - a valid optimization result is stored; the proposal may be executed
    /// </summary>
    ProposalOptimized = 27,

    /// <summary>
    /// Optimization failed - the last description optimization ended without a valid result
    /// </summary>
    OptimizationFailed = 28,

    /// <summary>
    /// ExecutionFailed - the proposal execution ended with an error
    /// </summary>
    ExecutionFailed = 30
}

/// <summary>
/// 会话类型（日常会话 / Proposal 会话）
/// </summary>
public enum SessionType
{
    /// <summary>
    /// Explicit values keep Chat and Proposal stable if members are reordered or added.
    /// </summary>
    Chat = 0,
    Proposal = 1,
    OneShot = 2
}

/// <summary>
/// Readonly is 0, so a default-initialized MessageMode is read-only.
/// </summary>
public enum MessageMode
{
    Readonly = 0,
    Edit = 1,
    Resolve = 2,
}

/// <summary>
/// User is 0, so an unset MessageType reads as a user message.
/// </summary>
public enum MessageType
{
    User = 0,
    Assistant = 1,
    System = 2,
    ToolUse = 3,
    ToolResult = 4,
    Result = 5
}

/// <summary>
/// None is 0 and is the default for an unassociated message. The generation, execution and archive
/// kinds are stored twice, once in each of the two linked sessions.
/// </summary>
public enum MessageAssociationType
{
    None = 0,
    /// <summary>
    /// 用于标识此消息是为原会话Massage添加的批注
    /// </summary>
    Annotation = 1,
    /// <summary>
    /// 用于标识此消息是关联的会话所生成之后产生的Proposal(存在原始会话和目标会话两条记录，互为对方的关联)
    /// </summary>
    ProposalGeneration = 2,
    /// <summary>
    /// 用于标识此消息是关联的会话所进行的执行消息(存在原始会话和目标会话两条记录，互为对方的关联)
    /// </summary>
    ProposalExecution = 3,
    /// <summary>
    /// 用于标识此消息是关联的会话所进行的归档消息(存在原始会话和目标会话两条记录，互为对方的关联)
    /// </summary>
    ProposalArchive = 4,
    /// <summary>
    /// Message 非固定持久数据，emsp 中只存在一条记录
    /// </summary>
    ProposalGenerationStart = 5,

    /// <summary>
    /// An internal operation message (e.g. a generated exercise); it never declares interactive user input.
    /// </summary>
    GeneralExecution = 6
}

namespace CalsaBex.Models;

/// <summary>
/// SignalR DTO 类型常量（定义方式类似 MessageType，符合 "dtoType.action.v1" 格式）
/// </summary>
public static class SignalRDtoType
{
    /// <summary>
    /// 消息流式传输通知
    /// </summary>
    public const string MessageStreaming = "message.streaming.v1";

    /// <summary>
    /// 消息完成通知
    /// </summary>
    public const string MessageCompleted = "message.completed.v1";

    /// <summary>
    /// 订阅确认通知
    /// </summary>
    public const string SubscriptionConfirmed = "subscription.confirmed.v1";

    /// <summary>
    /// 取消订阅确认通知
    /// </summary>
    public const string UnsubscriptionConfirmed = "unsubscription.confirmed.v1";

    /// <summary>
    /// These remote voice input names use the same dtoType.action.v1 form. The version segment is
    /// part of each name, so changing any string renames the event for every listener.
    /// </summary>
    public const string RemoteVoiceInputSubscriptionConfirmed = "remote.voice.input.subscription.confirmed.v1";

    public const string RemoteVoiceInputUnsubscriptionConfirmed = "remote.voice.input.unsubscription.confirmed.v1";

    public const string RemoteVoiceInputSendAccepted = "remote.voice.input.send.accepted.v1";

    public const string RemoteVoiceInputReceived = "remote.voice.input.received.v1";

    public const string RemoteVoiceInputCommandSnapshotUpdated = "remote.voice.input.command.snapshot.updated.v1";

    public const string RemoteVoiceInputCommandRequested = "remote.voice.input.command.requested.v1";

    /// <summary>
    /// The words match REPORT_REMOTE_VOICE_INPUT_COMMAND_RESULT in CommandTypes, with the verb
    /// dropped.
    /// </summary>
    public const string RemoteVoiceInputCommandResult = "remote.voice.input.command.result.v1";

    /// <summary>
    /// 错误通知
    /// </summary>
    public const string Error = "error.v1";

    /// <summary>
    /// 会话实时队列快照
    /// </summary>
    public const string SessionQueueUpdated = "session.queue.updated.v1";

    /// <summary>
    /// 会话中断事实
    /// </summary>
    public const string SessionCancelled = "session.cancelled.v1";

    /// <summary>会话前台等待工作携带 AgentWorkId（§3.13.7）。</summary>
    public const string SessionAgentWorkUpdated = "session.agent.work.updated.v1";

    /// <summary>会话前台等待通知携带 NotificationId（§3.13.7）。</summary>
    public const string SessionNotificationUpdated = "session.notification.updated.v1";

    /// <summary>
    /// The singular and plural answer results are separate names, matching ANSWER_SESSION_QUESTION
    /// and ANSWER_SESSION_QUESTIONS in CommandTypes. One trailing s is the only difference.
    /// </summary>
    public const string AnswerSessionQuestionResult = "answer.session.question.result.v1";

    public const string AnswerSessionQuestionsResult = "answer.session.questions.result.v1";

    /// <summary>
    /// EMSP 下的 Calrero auto-compose 提交完成信号。
    /// 只用于唤醒原会话检查终态，不推送消息正文、stdout 或 stderr。
    /// </summary>
    public const string AutoComposeCommitCompleted = "auto.compose.commit.completed.v1";

    /// <summary>
    /// The throughput, activity and achievement names below share the .updated.v1 suffix; only
    /// their leading segments tell them apart.
    /// </summary>
    public const string TokenThroughputUpdated = "token.throughput.updated.v1";

    public const string SessionActivitySummaryUpdated = "session.activity.summary.updated.v1";

    /// <summary>
    /// The quavazo prefix is one lowercase segment, unlike the dotted multi-segment prefixes
    /// around it.
    /// </summary>
    public const string QuavazoSnapshotUpdated = "quavazo.snapshot.updated.v1";

    public const string DailyAchievementSnapshotUpdated = "daily.achievement.snapshot.updated.v1";

    public const string GlobalAchievementSnapshotUpdated = "global.achievement.snapshot.updated.v1";

    /// <summary>Deep-Health V-A/V-17：EMSP 权威 timeline 游标快照。</summary>
    public const string SystemTimelineUpdated = "system.timeline.updated.v1";

    /// <summary>只携带项目 canonical key 的 Git 状态权威快照信号。</summary>
    public const string ProjectGitSnapshotUpdated = "project.git.snapshot.updated.v1";

    /// <remarks>
    /// 项目感知的最近改动远程列表权威信号。
    /// 只携带项目 key、接受 cursor 和已完成快照，不携带 stdout、stderr、prompt、
    /// SharedFolder runtime/ref、heroOs 或认证信息。
    /// </remarks>
    public const string RecentChangedRemotesUpdated = "recent.changed.remotes.updated.v1";

    /// <summary>只携带活跃项目 key 的 CLI 监控权威快照信号。</summary>
    public const string AgentCliMonitoringSnapshotUpdated = "agent.cli.monitoring.snapshot.updated.v1";

    /// <summary>只携带 AgentCliMonitor Resource 引用键的 Code Server 权威快照信号。</summary>
    public const string CodeServerHealthSnapshotUpdated = "code.server.health.snapshot.updated.v1";

    /// <summary>只携带典型账号/服务组 usage revision 与快照漂移标记的权威变更信号。</summary>
    public const string TokenMonitorUsageUpdated = "tokenmonitor.usage.updated.v1";

    /// <summary>只携带低耗用量警报已原子提交的 revision 信号；遥测频道仍作为实时补充。</summary>
    public const string TokenUsageAlertRaised = "tokenmonitor.usage.alert.v1";
}

public enum TextFormat
{
    Plain = 0,
    Markdown = 1,
    Html = 2
}

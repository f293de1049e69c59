/*
 * Defines the shared envelope that every server-to-client SignalR message inherits: a type string,
 * a random id, a creation timestamp and an optional delivery target. The class is set up for three
 * serializers. System.Text.Json picks the concrete type from the registered list by the "type"
 * discriminator, MessagePack writes members under string keys, and Orleans identifies the base
 * members by the numeric ids 0 to 3. Each derived constructor sets Type to the string it is
 * registered under here, so the JSON discriminator and the MessagePack type key carry the same
 * value.
 */
namespace CalsaBex.Models;

// FailSerialization makes System.Text.Json throw when it is asked to serialize, through this base
// type, a subclass with no JsonDerivedType entry, so each new message type needs a line in this
// list.
[global::Orleans.GenerateSerializer]
[System.Text.Json.Serialization.JsonPolymorphic(
    TypeDiscriminatorPropertyName = "type",
    UnknownDerivedTypeHandling = System.Text.Json.Serialization.JsonUnknownDerivedTypeHandling.FailSerialization
)]
[System.Text.Json.Serialization.JsonDerivedType(typeof(MessageStreamingDto), "message.streaming.v1")]
[System.Text.Json.Serialization.JsonDerivedType(typeof(MessageCompletedDto), "message.completed.v1")]
[System.Text.Json.Serialization.JsonDerivedType(typeof(SubscriptionConfirmedResponse), "subscription.confirmed.v1")]
[System.Text.Json.Serialization.JsonDerivedType(typeof(UnsubscriptionConfirmedResponse), "unsubscription.confirmed.v1")]
[System.Text.Json.Serialization.JsonDerivedType(typeof(RemoteVoiceInputSubscriptionConfirmedResponse), "remote.voice.input.subscription.confirmed.v1")]
[System.Text.Json.Serialization.JsonDerivedType(typeof(RemoteVoiceInputUnsubscriptionConfirmedResponse), "remote.voice.input.unsubscription.confirmed.v1")]
[System.Text.Json.Serialization.JsonDerivedType(typeof(RemoteVoiceInputSendAcceptedResponse), "remote.voice.input.send.accepted.v1")]
[System.Text.Json.Serialization.JsonDerivedType(typeof(RemoteVoiceInputReceivedDto), "remote.voice.input.received.v1")]
[System.Text.Json.Serialization.JsonDerivedType(typeof(RemoteVoiceInputCommandSnapshotUpdatedDto), "remote.voice.input.command.snapshot.updated.v1")]
[System.Text.Json.Serialization.JsonDerivedType(typeof(RemoteVoiceInputCommandRequestedDto), "remote.voice.input.command.requested.v1")]
[System.Text.Json.Serialization.JsonDerivedType(typeof(RemoteVoiceInputCommandResultDto), "remote.voice.input.command.result.v1")]
[System.Text.Json.Serialization.JsonDerivedType(typeof(ErrorResponse), "error.v1")]
[System.Text.Json.Serialization.JsonDerivedType(typeof(SessionQueueUpdatedDto), "session.queue.updated.v1")]
[System.Text.Json.Serialization.JsonDerivedType(typeof(SessionCancelledDto), "session.cancelled.v1")]
[System.Text.Json.Serialization.JsonDerivedType(typeof(TokenThroughputUpdatedDto), "token.throughput.updated.v1")]
[System.Text.Json.Serialization.JsonDerivedType(typeof(QuavazoSnapshotUpdatedDto), "quavazo.snapshot.updated.v1")]
[System.Text.Json.Serialization.JsonDerivedType(typeof(DailyAchievementSnapshotUpdatedDto), "daily.achievement.snapshot.updated.v1")]
[System.Text.Json.Serialization.JsonDerivedType(typeof(GlobalAchievementSnapshotUpdatedDto), "global.achievement.snapshot.updated.v1")]
[System.Text.Json.Serialization.JsonDerivedType(typeof(SystemTimelineUpdatedDto), "system.timeline.updated.v1")]
[System.Text.Json.Serialization.JsonDerivedType(typeof(ProjectGitSnapshotUpdatedDto), "project.git.snapshot.updated.v1")]
[System.Text.Json.Serialization.JsonDerivedType(typeof(RecentChangedRemotesUpdatedDto), "recent.changed.remotes.updated.v1")]
[System.Text.Json.Serialization.JsonDerivedType(typeof(AgentCliMonitoringSnapshotUpdatedDto), "agent.cli.monitoring.snapshot.updated.v1")]
[System.Text.Json.Serialization.JsonDerivedType(typeof(CodeServerHealthSnapshotUpdatedDto), "code.server.health.snapshot.updated.v1")]
[System.Text.Json.Serialization.JsonDerivedType(typeof(TokenMonitorUsageUpdatedDto), "tokenmonitor.usage.updated.v1")]
[System.Text.Json.Serialization.JsonDerivedType(typeof(TokenUsageAlertRaisedDto), "tokenmonitor.usage.alert.v1")]
[System.Text.Json.Serialization.JsonDerivedType(typeof(AutoComposeCommitCompletedDto), "auto.compose.commit.completed.v1")]
[System.Text.Json.Serialization.JsonDerivedType(typeof(SessionActivitySummaryUpdatedDto), "session.activity.summary.updated.v1")]
[System.Text.Json.Serialization.JsonDerivedType(typeof(SessionAgentWorkUpdatedDto), "session.agent.work.updated.v1")]
[System.Text.Json.Serialization.JsonDerivedType(typeof(SessionNotificationUpdatedDto), "session.notification.updated.v1")]
[System.Text.Json.Serialization.JsonDerivedType(typeof(AnswerSessionQuestionResultResponse), "answer.session.question.result.v1")]
[System.Text.Json.Serialization.JsonDerivedType(typeof(AnswerSessionQuestionsResultResponse), "answer.session.questions.result.v1")]
[MessagePack.MessagePackObject]
public abstract class SignalRDtoBase
{
    // Prefix put before every session group name that GetSessionGroupName builds.
    private const string SessionGroupPrefix = "session:";

    // Null by default. A subclass may leave it unset, set it to null, or point it at a named
    // group, for example the remote voice input group or a session group from GetSessionGroupName.
    [global::Orleans.Id(3)]
    [MessagePack.Key("target")]
    public string? Target { get; set; }

    // Builds the name by interpolating the id after the prefix, so an id that formats as abc gives
    // session:abc.
    public static string GetSessionGroupName(SessionId sessionId) =>
        $"{SessionGroupPrefix}{sessionId}";
    
    // Has a protected setter, so only a subclass can assign it; Required with AllowEmptyStrings
    // false means an instance whose constructor never set Type fails validation.
    [global::Orleans.Id(0)]
    [System.ComponentModel.DataAnnotations.Required(AllowEmptyStrings = false)]
    [MessagePack.Key("type")]
    public string Type { get; protected set; } = string.Empty;
    // A new random GUID string for each instance unless it is overwritten, so two messages built
    // from the same data still carry different ids.
    [global::Orleans.Id(1)]
    [System.ComponentModel.DataAnnotations.Required(AllowEmptyStrings = false)]
    [MessagePack.Key("id")]
    public string Id { get; set; } = Guid.NewGuid().ToString();
    // Taken from the UTC clock at construction and settable only by subclasses.
    [global::Orleans.Id(2)]
    [System.ComponentModel.DataAnnotations.Required]
    [MessagePack.Key("timestamp")]
    public DateTime Timestamp { get; protected set; } = DateTime.UtcNow;
}

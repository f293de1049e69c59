using System.Text.Json.Serialization;
using Orleans;

namespace CalsaBex.Models;

/// <summary>
/// Summary of one session as returned by the session APIs and pushed on updates: identity, status,
/// project, queue and schedule counts, the chat hero and the proposal stage executors.
/// Ids and JSON names form the wire contract.
/// </summary>
[GenerateSerializer]
[Alias("PCode.Models.SessionResponseDto")]
[MessagePack.MessagePackObject]
public class SessionResponseDto
{
    [Id(0)]
    [JsonPropertyName("sessionId")]
    [MessagePack.Key("sessionId")]
    public SessionId SessionId { get; set; }

    [Id(1)]
    [JsonPropertyName("title")]
    [MessagePack.Key("title")]
    public string Title { get; set; } = string.Empty;

    [Id(2)]
    [JsonPropertyName("description")]
    [MessagePack.Key("description")]
    public string? Description { get; set; }

    [Id(3)]
    [JsonPropertyName("chiefComplaint")]
    [MessagePack.Key("chiefComplaint")]
    public string? ChiefComplaint { get; set; }

    [Id(4)]
    [JsonPropertyName("code")]
    [MessagePack.Key("code")]
    public int Code { get; set; }

    [Id(5)]
    [JsonPropertyName("type")]
    [MessagePack.Key("type")]
    public SessionType Type { get; set; }

    [Id(6)]
    [JsonPropertyName("status")]
    [MessagePack.Key("status")]
    public SessionStatus Status { get; set; }

    /// <summary>
    /// Derived from the status when the summary is built, kept for clients of the older shape.
    /// </summary>
    [Id(7)]
    [JsonPropertyName("isActive")]
    [MessagePack.Key("isActive")]
    public bool IsActive { get; set; }

    [Id(8)]
    [JsonPropertyName("lastActiveAt")]
    [MessagePack.Key("lastActiveAt")]
    public DateTime? LastActiveAt { get; set; }

    [Id(9)]
    [JsonPropertyName("projectId")]
    [MessagePack.Key("projectId")]
    public ProjectId ProjectId { get; set; }

    [Id(10)]
    [JsonPropertyName("projectName")]
    [MessagePack.Key("projectName")]
    public string ProjectName { get; set; } = string.Empty;

    [Id(11)]
    [JsonPropertyName("projectPath")]
    [MessagePack.Key("projectPath")]
    public string ProjectPath { get; set; } = string.Empty;

    [Id(12)]
    [JsonPropertyName("proposalName")]
    [MessagePack.Key("proposalName")]
    public string? ProposalName { get; set; }

    /// <summary>
    /// Set only for proposal sessions whose OpenSpec files could be read.
    /// </summary>
    [Id(13)]
    [JsonPropertyName("openSpecFiles")]
    [MessagePack.Key("openSpecFiles")]
    public OpenSpecFilesInfo? OpenSpecFiles { get; set; }

    [Id(14)]
    [JsonPropertyName("pendingMessageCount")]
    [MessagePack.Key("pendingMessageCount")]
    public int PendingMessageCount { get; set; }

    /// <summary>
    /// Null for archived sessions, which return no queue.
    /// </summary>
    [Id(15)]
    [JsonPropertyName("queueMessages")]
    [MessagePack.Key("queueMessages")]
    public List<QueueMessageSummaryDto>? QueueMessages { get; set; }

    [Id(16)]
    [JsonPropertyName("workingDirectory")]
    [MessagePack.Key("workingDirectory")]
    public string? WorkingDirectory { get; set; }

    [Id(17)]
    [JsonPropertyName("metadata")]
    [MessagePack.Key("metadata")]
    public string? Metadata { get; set; }

    [Id(18)]
    [JsonPropertyName("chatExecutorType")]
    [MessagePack.Key("chatExecutorType")]
    public AIProviderType? ChatExecutorType { get; set; }

    [Id(19)]
    [JsonPropertyName("chatHero")]
    [MessagePack.Key("chatHero")]
    public ChatHeroSummaryDto? ChatHero { get; set; }

    /// <summary>
    /// Keyed by proposal stage.
    /// </summary>
    [Id(20)]
    [JsonPropertyName("stageExecutorMap")]
    [MessagePack.Key("stageExecutorMap")]
    public Dictionary<string, StageExecutorInfoDto>? StageExecutorMap { get; set; }

    /// <summary>
    /// Keyed by proposal stage.
    /// </summary>
    [Id(21)]
    [JsonPropertyName("stageHeroSelectionMap")]
    [MessagePack.Key("stageHeroSelectionMap")]
    public Dictionary<string, StageHeroSelectionDto>? StageHeroSelectionMap { get; set; }

    [Id(22)]
    [JsonPropertyName("runtimeModelLabel")]
    [MessagePack.Key("runtimeModelLabel")]
    public string? RuntimeModelLabel { get; set; }

    [Id(23)]
    [JsonPropertyName("processingStartedAt")]
    [MessagePack.Key("processingStartedAt")]
    public DateTime? ProcessingStartedAt { get; set; }

    /// <summary>
    /// The status before the current one, where the current one is a waiting or backlog state.
    /// </summary>
    [Id(24)]
    [JsonPropertyName("previousStatus")]
    [MessagePack.Key("previousStatus")]
    public SessionStatus? PreviousStatus { get; set; }

    [Id(25)]
    [JsonPropertyName("notifications")]
    [MessagePack.Key("notifications")]
    public List<SessionNotificationDto>? Notifications { get; set; }

    /// <summary>
    /// Ordered by due time; null for archived sessions.
    /// </summary>
    [Id(26)]
    [JsonPropertyName("scheduledMessages")]
    [MessagePack.Key("scheduledMessages")]
    public List<QueueMessageSummaryDto>? ScheduledMessages { get; set; }

    [Id(27)]
    [JsonPropertyName("scheduledMessageCount")]
    [MessagePack.Key("scheduledMessageCount")]
    public int ScheduledMessageCount { get; set; }

    [Id(28)]
    [JsonPropertyName("nextScheduledAtUtc")]
    [MessagePack.Key("nextScheduledAtUtc")]
    public DateTime? NextScheduledAtUtc { get; set; }

    [Id(29)]
    [JsonPropertyName("isMonoSpecs")]
    [MessagePack.Key("isMonoSpecs")]
    public bool IsMonoSpecs { get; set; }

    [Id(30)]
    [JsonPropertyName("enableIndependentWorkspace")]
    [MessagePack.Key("enableIndependentWorkspace")]
    public bool EnableIndependentWorkspace { get; set; }

    [Id(31)]
    [JsonPropertyName("baseBranch")]
    [MessagePack.Key("baseBranch")]
    public string? BaseBranch { get; set; }
}

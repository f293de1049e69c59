/*
 * Defines the SignalR messages for remote voice input, all sent to one fixed group. They cover
 * joining and leaving, acceptance of a sent text and delivery of that text to a receiver. They
 * also cover a snapshot of the commands a receiver offers, a request to run one of them, and its
 * result. Each message constructor sets its own type string and points Target at
 * RemoteVoiceInputGroup.Name, so a newly built instance is already aimed at the group. RequestId,
 * the sender and receiver connection ids and InputInstanceId let both ends match requests with
 * replies.
 */
namespace CalsaBex.Models;

/// <summary>
/// Holds the one group name shared by every message below; GetGroupName returns the same constant,
/// so both give identical strings.
/// </summary>
public static class RemoteVoiceInputGroup
{
    public const string Name = "remote-voice-input";

    public static string GetGroupName() => Name;
}

[MessagePack.MessagePackObject]
public class RemoteVoiceInputSubscriptionConfirmedResponse : SignalRDtoBase
{
    [MessagePack.Key("requestId")]
    public string RequestId { get; set; } = string.Empty;

    /// <summary>
    /// Defaults to the same constant as Target, so the reported group and the delivery group agree
    /// unless one of them is changed.
    /// </summary>
    [MessagePack.Key("groupName")]
    public string GroupName { get; set; } = RemoteVoiceInputGroup.Name;

    [MessagePack.Key("inputInstanceId")]
    public string InputInstanceId { get; set; } = string.Empty;

    /// <summary>
    /// Read from the clock when the object is built, separately from the base Timestamp, so the two
    /// values can differ slightly.
    /// </summary>
    [MessagePack.Key("joinedAt")]
    public DateTime JoinedAt { get; set; } = DateTime.UtcNow;

    public RemoteVoiceInputSubscriptionConfirmedResponse()
    {
        Type = "remote.voice.input.subscription.confirmed.v1";
        Target = RemoteVoiceInputGroup.Name;
    }
}

[MessagePack.MessagePackObject]
public class RemoteVoiceInputUnsubscriptionConfirmedResponse : SignalRDtoBase
{
    /// <summary>
    /// Nullable here, unlike in the other confirmations, so an unsubscription can be confirmed
    /// without an input instance.
    /// </summary>
    [MessagePack.Key("inputInstanceId")]
    public string? InputInstanceId { get; set; }

    [MessagePack.Key("requestId")]
    public string RequestId { get; set; } = string.Empty;

    [MessagePack.Key("groupName")]
    public string GroupName { get; set; } = RemoteVoiceInputGroup.Name;

    [MessagePack.Key("leftAt")]
    public DateTime LeftAt { get; set; } = DateTime.UtcNow;

    public RemoteVoiceInputUnsubscriptionConfirmedResponse()
    {
        Type = "remote.voice.input.unsubscription.confirmed.v1";
        Target = RemoteVoiceInputGroup.Name;
    }
}

[MessagePack.MessagePackObject]
public class RemoteVoiceInputSendAcceptedResponse : SignalRDtoBase
{
    [MessagePack.Key("requestId")]
    public string RequestId { get; set; } = string.Empty;

    [MessagePack.Key("groupName")]
    public string GroupName { get; set; } = RemoteVoiceInputGroup.Name;

    [MessagePack.Key("inputInstanceId")]
    public string InputInstanceId { get; set; } = string.Empty;

    [MessagePack.Key("sentAt")]
    public DateTime SentAt { get; set; } = DateTime.UtcNow;

    public RemoteVoiceInputSendAcceptedResponse()
    {
        Type = "remote.voice.input.send.accepted.v1";
        Target = RemoteVoiceInputGroup.Name;
    }
}

[MessagePack.MessagePackObject]
public class RemoteVoiceInputReceivedDto : SignalRDtoBase
{
    /// <summary>
    /// Required rejects empty strings, so validating this message fails while Text keeps its empty
    /// default.
    /// </summary>
    [System.ComponentModel.DataAnnotations.Required]
    [MessagePack.Key("text")]
    public string Text { get; set; } = string.Empty;

    [MessagePack.Key("confirmAfterInsert")]
    public bool ConfirmAfterInsert { get; set; }

    [MessagePack.Key("requestId")]
    public string RequestId { get; set; } = string.Empty;

    [MessagePack.Key("senderConnectionId")]
    public string SenderConnectionId { get; set; } = string.Empty;

    [MessagePack.Key("inputInstanceId")]
    public string InputInstanceId { get; set; } = string.Empty;

    [MessagePack.Key("receiverConnectionId")]
    public string ReceiverConnectionId { get; set; } = string.Empty;

    public RemoteVoiceInputReceivedDto()
    {
        Type = "remote.voice.input.received.v1";
        Target = RemoteVoiceInputGroup.Name;
    }
}

/// <summary>
/// Not a SignalR message on its own; instances travel inside the snapshot's Commands list. A
/// descriptor built without further settings is enabled, has the primary style and has no disabled
/// reason.
/// </summary>
[MessagePack.MessagePackObject]
public class RemoteVoiceInputCommandDescriptorDto
{
    [System.ComponentModel.DataAnnotations.Required]
    [MessagePack.Key("commandId")]
    public string CommandId { get; set; } = string.Empty;

    [System.ComponentModel.DataAnnotations.Required]
    [MessagePack.Key("label")]
    public string Label { get; set; } = string.Empty;

    [MessagePack.Key("enabled")]
    public bool Enabled { get; set; } = true;

    [MessagePack.Key("disabledReason")]
    public string? DisabledReason { get; set; }

    [MessagePack.Key("style")]
    public string Style { get; set; } = "primary";
}

[MessagePack.MessagePackObject]
public class RemoteVoiceInputCommandSnapshotUpdatedDto : SignalRDtoBase
{
    /// <summary>
    /// Every field that describes the receiver is nullable, so a snapshot can report that no
    /// receiver is active and still be sent with an empty Commands list.
    /// </summary>
    [MessagePack.Key("hasActiveReceiver")]
    public bool HasActiveReceiver { get; set; }

    [MessagePack.Key("inputInstanceId")]
    public string? InputInstanceId { get; set; }

    [MessagePack.Key("receiverConnectionId")]
    public string? ReceiverConnectionId { get; set; }

    [MessagePack.Key("sceneId")]
    public string? SceneId { get; set; }

    [MessagePack.Key("sceneLabel")]
    public string? SceneLabel { get; set; }

    [MessagePack.Key("contextTitle")]
    public string? ContextTitle { get; set; }

    [MessagePack.Key("receiverRevision")]
    public long? ReceiverRevision { get; set; }

    /// <summary>
    /// Starts empty rather than null, so a snapshot with no commands sends an empty list.
    /// </summary>
    [MessagePack.Key("commands")]
    public List<RemoteVoiceInputCommandDescriptorDto> Commands { get; set; } = [];

    public RemoteVoiceInputCommandSnapshotUpdatedDto()
    {
        Type = "remote.voice.input.command.snapshot.updated.v1";
        Target = RemoteVoiceInputGroup.Name;
    }
}

[MessagePack.MessagePackObject]
public class RemoteVoiceInputCommandRequestedDto : SignalRDtoBase
{
    [System.ComponentModel.DataAnnotations.Required]
    [MessagePack.Key("requestId")]
    public string RequestId { get; set; } = string.Empty;

    [System.ComponentModel.DataAnnotations.Required]
    [MessagePack.Key("text")]
    public string Text { get; set; } = string.Empty;

    [System.ComponentModel.DataAnnotations.Required]
    [MessagePack.Key("commandId")]
    public string CommandId { get; set; } = string.Empty;

    /// <summary>
    /// Not nullable, so an unset revision is sent as 0 rather than left out; the snapshot and the
    /// result carry it as nullable.
    /// </summary>
    [MessagePack.Key("receiverRevision")]
    public long ReceiverRevision { get; set; }

    [MessagePack.Key("senderConnectionId")]
    public string SenderConnectionId { get; set; } = string.Empty;

    [MessagePack.Key("receiverConnectionId")]
    public string ReceiverConnectionId { get; set; } = string.Empty;

    [MessagePack.Key("inputInstanceId")]
    public string InputInstanceId { get; set; } = string.Empty;

    public RemoteVoiceInputCommandRequestedDto()
    {
        Type = "remote.voice.input.command.requested.v1";
        Target = RemoteVoiceInputGroup.Name;
    }
}

[MessagePack.MessagePackObject]
public class RemoteVoiceInputCommandResultDto : SignalRDtoBase
{
    [System.ComponentModel.DataAnnotations.Required]
    [MessagePack.Key("requestId")]
    public string RequestId { get; set; } = string.Empty;

    [System.ComponentModel.DataAnnotations.Required]
    [MessagePack.Key("commandId")]
    public string CommandId { get; set; } = string.Empty;

    /// <summary>
    /// Defaults to succeeded, so a result built without setting Status reports success, with
    /// ErrorCode and Message left null.
    /// </summary>
    [System.ComponentModel.DataAnnotations.Required]
    [MessagePack.Key("status")]
    public string Status { get; set; } = "succeeded";

    [MessagePack.Key("message")]
    public string? Message { get; set; }

    [MessagePack.Key("errorCode")]
    public string? ErrorCode { get; set; }

    [MessagePack.Key("receiverConnectionId")]
    public string? ReceiverConnectionId { get; set; }

    [MessagePack.Key("inputInstanceId")]
    public string? InputInstanceId { get; set; }

    [MessagePack.Key("receiverRevision")]
    public long? ReceiverRevision { get; set; }

    public RemoteVoiceInputCommandResultDto()
    {
        Type = "remote.voice.input.command.result.v1";
        Target = RemoteVoiceInputGroup.Name;
    }
}

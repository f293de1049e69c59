/*
 * String values for remote voice input command result statuses, command styles and error codes.
 * Statuses and styles are lowercase words, while error codes are uppercase and share the
 * REMOTE_VOICE_INPUT_ prefix.
 */
namespace CalsaBex.Models;

public static class RemoteVoiceInputCommandResultStatus
{
    public const string Succeeded = "succeeded";
    public const string Failed = "failed";
}

public static class RemoteVoiceInputCommandStyle
{
    public const string Primary = "primary";
    public const string Secondary = "secondary";
}

public static class RemoteVoiceInputErrorCodes
{
    public const string NoActiveReceiver = "REMOTE_VOICE_INPUT_NO_ACTIVE_RECEIVER";
    public const string StaleReceiverRevision = "REMOTE_VOICE_INPUT_STALE_RECEIVER_REVISION";
    public const string UnknownCommand = "REMOTE_VOICE_INPUT_UNKNOWN_COMMAND";
    /// <summary>
    /// Begins with the full text of UnknownCommand, so a prefix match would conflate the two codes.
    /// </summary>
    public const string UnknownCommandRequest = "REMOTE_VOICE_INPUT_UNKNOWN_COMMAND_REQUEST";
}

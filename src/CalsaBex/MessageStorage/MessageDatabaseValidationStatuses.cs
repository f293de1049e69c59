namespace CalsaBex.MessageStorage;

/// <summary>
/// The validation states a message database shard file is reported with.
/// </summary>
public static class MessageDatabaseValidationStatuses
{
    public const string Ready = "Ready";
    public const string Healthy = "Healthy";
    public const string Missing = "Missing";
    public const string Invalid = "Invalid";
    public const string InvalidName = "InvalidName";
    public const string InvalidRequest = "InvalidRequest";
    public const string ValidationFailed = "ValidationFailed";
}

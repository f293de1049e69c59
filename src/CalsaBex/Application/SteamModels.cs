namespace CalsaBex.Application;

/// <summary>
/// One achievement of the configured player as Steam reports it.
/// </summary>
public sealed record SteamRemoteAchievement(string SteamAchievementId, bool Achieved, DateTimeOffset? UnlockedAtUtc = null);

/// <summary>
/// The Steam settings a Web API call uses: stored values over configured options, the API key
/// already unprotected. ToString leaves the key out so it never reaches a log.
/// </summary>
public sealed record SteamEffectiveConfiguration(int AppId, string ApiKey, string SteamUserId)
{
    public override string ToString() => $"SteamEffectiveConfiguration {{ AppId = {AppId}, SteamUserId = {SteamUserId} }}";
}

/// <summary>
/// The stored Steam settings; the API key is kept only in protected form.
/// </summary>
public sealed record SteamConfigurationState(int? SteamAppId, string? SteamUserId, string? ProtectedApiKey);

/// <summary>
/// Settings to store; a null value leaves the stored one unchanged. The API key is plain text and
/// is protected by the store.
/// </summary>
public sealed record SteamConfigurationUpdate(int? SteamAppId, string? SteamUserId, string? ApiKey);

/// <summary>
/// A Steam failure with one of the <see cref="SteamErrorCodes"/>.
/// </summary>
public class SteamWebApiException : Exception
{
    public SteamWebApiException(string errorCode, string message, Exception? innerException = null)
        : base(message, innerException)
    {
        ErrorCode = errorCode;
    }

    public string ErrorCode { get; }
}

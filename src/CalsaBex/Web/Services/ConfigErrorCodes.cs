namespace CalsaBex.Web.Services;

/// <summary>
/// Codes follow CalsaBex.&lt;Area&gt;.&lt;Reason&gt;. The string value is the code, not the
/// constant name. Some differ: ImagesIdRequired is "...ImageIdRequired", and
/// SystemResetConfirmation is "...ConfirmationRequired". DoubaoConnectionFailed uses the
/// DoubaoVoice area.
/// </summary>
public static class ConfigErrorCodes
{
    public const string ImagesNotFound = "CalsaBex.Images.NotFound";
    public const string ImagesForbidden = "CalsaBex.Images.Forbidden";
    public const string ImagesInvalidSessionId = "CalsaBex.Images.InvalidSessionId";
    public const string ImagesIdRequired = "CalsaBex.Images.ImageIdRequired";
    public const string DoubaoConnectionFailed = "CalsaBex.DoubaoVoice.ConnectionFailed";
    public const string FavoritesNotFound = "CalsaBex.Favorites.NotFound";
    public const string FavoritesPayloadTooLarge = "CalsaBex.Favorites.PayloadTooLarge";
    public const string RequestBodyRequired = "CalsaBex.Config.RequestBodyRequired";
    public const string SystemResetConfirmation = "CalsaBex.SystemReset.ConfirmationRequired";
    public const string SystemResetInProgress = "CalsaBex.SystemReset.InProgress";
    public const string SystemResetFailed = "CalsaBex.SystemReset.Failed";
    public const string StandardPhraseInvalid = "CalsaBex.StandardPhrase.Invalid";
    public const string PlanningDirectionInvalid = "CalsaBex.PlanningDirection.Invalid";
    public const string PlanningDirectionInvalidConfiguration = "CalsaBex.PlanningDirection.InvalidConfiguration";
}

namespace CalsaBex.Application.Services;

/// <summary>
/// Startup splash settings: the splash either picks a random image on each startup or always
/// shows the image named by FixedImageKey.
/// </summary>
public static class FrontendConfigStartupSplashRules
{
    public const string RandomEachStartup = "random-each-startup";
    public const string Fixed = "fixed";

    /// <summary>Unknown or empty modes fall back to a random image on each startup.</summary>
    public static string NormalizeSelectionMode(string? selectionMode)
    {
        var normalized = selectionMode?.Trim();
        return string.Equals(normalized, Fixed, StringComparison.OrdinalIgnoreCase)
            ? Fixed
            : RandomEachStartup;
    }

    /// <summary>A blank key means no image was chosen and is stored as null.</summary>
    public static string? NormalizeFixedImageKey(string? fixedImageKey)
    {
        return string.IsNullOrWhiteSpace(fixedImageKey) ? null : fixedImageKey.Trim();
    }
}

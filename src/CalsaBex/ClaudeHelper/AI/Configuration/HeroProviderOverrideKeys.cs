/*
 * Defines the string keys for per-provider overrides and classifies them. Any key starting with
 * "provider." is an override key, but only the fixed set below or keys under "provider.settings."
 * are supported. TryGetSettingName extracts the setting name from keys of the second kind.
 */
namespace CalsaBex.ClaudeHelper.AI.Configuration;

public static class HeroProviderOverrideKeys
{
    public const string Prefix = "provider.";
    public const string Model = "provider.model";
    public const string WorkingDirectory = "provider.workingDirectory";
    public const string PermissionMode = "provider.permissionMode";
    public const string AllowedTools = "provider.allowedTools";
    public const string DisallowedTools = "provider.disallowedTools";
    public const string ExecutablePath = "provider.executablePath";
    public const string ApiKey = "provider.apiKey";
    public const string ApiEndpoint = "provider.apiEndpoint";
    public const string ModelMapping = "provider.modelMapping";
    public const string SettingsPrefix = "provider.settings.";

    /// <summary>
    /// Matching is ordinal, so case must match exactly: "Provider.Model" is neither an override key
    /// nor a supported one.
    /// </summary>
    public static readonly IReadOnlySet<string> SupportedKeys = new HashSet<string>(StringComparer.Ordinal)
    {
        Model,
        WorkingDirectory,
        PermissionMode,
        AllowedTools,
        DisallowedTools,
        ExecutablePath,
        ApiKey,
        ApiEndpoint,
        ModelMapping
    };

    public static bool IsProviderOverrideKey(string key)
    {
        return key.StartsWith(Prefix, StringComparison.Ordinal);
    }

    public static bool IsSupportedProviderOverrideKey(string key)
    {
        return SupportedKeys.Contains(key) || key.StartsWith(SettingsPrefix, StringComparison.Ordinal);
    }

    public static string? TryGetSettingName(string key)
    {
        if (!key.StartsWith(SettingsPrefix, StringComparison.Ordinal))
        {
            return null;
        }

        // For example, "provider.settings. timeout " yields "timeout", while "provider.settings."
        // alone or followed only by spaces yields null.
        var settingName = key[SettingsPrefix.Length..].Trim();
        return string.IsNullOrWhiteSpace(settingName) ? null : settingName;
    }
}

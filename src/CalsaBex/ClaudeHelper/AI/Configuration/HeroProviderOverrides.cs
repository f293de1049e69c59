namespace CalsaBex.ClaudeHelper.AI.Configuration;

/// <summary>
/// Defines an explicit Hero provider override supplied by the caller.
/// </summary>
/// <param name="Model">An optional model override.</param>
/// <param name="WorkingDirectory">An optional working directory override.</param>
/// <param name="PermissionMode">An optional permission mode override.</param>
/// <param name="AllowedTools">Optional tools to allow.</param>
/// <param name="DisallowedTools">Optional tools to disallow.</param>
/// <param name="ExecutablePath">An optional executable path override.</param>
/// <param name="ApiKey">An optional API key override.</param>
/// <param name="ApiEndpoint">An optional API endpoint override.</param>
/// <param name="ModelMapping">An optional model mapping override.</param>
/// <param name="Settings">Additional provider-specific overrides.</param>
public sealed record HeroProviderOverrides(
    string? Model,
    string? WorkingDirectory,
    string? PermissionMode,
    string[]? AllowedTools,
    string[]? DisallowedTools,
    string? ExecutablePath,
    string? ApiKey,
    string? ApiEndpoint,
    Dictionary<string, string>? ModelMapping,
    Dictionary<string, string> Settings)
{
    /// <summary>
    /// True when any field carries a value. Whitespace-only strings and empty arrays or maps count
    /// as unset, so a record with only a blank Model reports false. Any Settings entry counts,
    /// whatever its value. Settings is read without a null check, so it must be non-null.
    /// </summary>
    public bool HasOverrides =>
        !string.IsNullOrWhiteSpace(Model) ||
        !string.IsNullOrWhiteSpace(WorkingDirectory) ||
        !string.IsNullOrWhiteSpace(PermissionMode) ||
        (AllowedTools?.Length ?? 0) > 0 ||
        (DisallowedTools?.Length ?? 0) > 0 ||
        !string.IsNullOrWhiteSpace(ExecutablePath) ||
        !string.IsNullOrWhiteSpace(ApiKey) ||
        !string.IsNullOrWhiteSpace(ApiEndpoint) ||
        (ModelMapping?.Count ?? 0) > 0 ||
        Settings.Count > 0;
}

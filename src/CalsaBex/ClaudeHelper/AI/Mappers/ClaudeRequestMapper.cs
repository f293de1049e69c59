using CalsaBex.ClaudeHelper.AI.Configuration;
using CalsaBex.ClaudeHelper.AI.Models;
using CalsaBex.ClaudeHelper.Types;
using CalsaBex.Models;

namespace CalsaBex.ClaudeHelper.AI.Mappers;

/// <summary>
/// Maps AIRequest to ClaudeSessionOptions
/// </summary>
public static class ClaudeRequestMapper
{
    private static string GetTempDirectory()
    {
        // Trailing separator removed so the path matches directories given without one.
        return Path.GetTempPath().TrimEnd(Path.DirectorySeparatorChar);
    }

    /// <summary>
    /// Maps AIRequest and ProviderConfiguration to ClaudeSessionOptions
    /// </summary>
    /// <param name="request">AI request</param>
    /// <param name="config">Provider configuration</param>
    /// <returns>Claude session options</returns>
    public static ClaudeSessionOptions MapToSessionOptions(
        AIRequest request,
        ProviderConfiguration config)
    {
        // A configured model overrides the one on the request, and blank values count as unset.
        var model = NormalizeOptionalValue(config.Model) ?? NormalizeOptionalValue(request.Model);

        return new ClaudeSessionOptions
        {
            WorkingDirectory = request.WorkingDirectory ?? config.WorkingDirectory ?? GetSetting(request, "WorkingDirectory") ?? GetTempDirectory(),
            AllowedTools = request.AllowedTools.Length > 0
                ? request.AllowedTools
                : config.AllowedTools ?? [],
            DisallowedTools = config.DisallowedTools ?? [],
            PermissionMode = request.PermissionMode,
            CessionId = CessionId.New(), // Generate new ID for each request
            AddDir = GetArraySetting(request, "AddDir") ?? [],
            Model = model
        };
    }

    /// <summary>
    /// Retrieves a string setting from the request options
    /// </summary>
    /// <param name="request">AI request</param>
    /// <param name="key">Setting key</param>
    /// <returns>Setting value or null</returns>
    private static string? GetSetting(AIRequest request, string key)
    {
        // Only an actual string value counts; a value of any other type is ignored as if the
        // setting were missing.
        if (request.Options?.Settings.TryGetValue(key, out var value) == true && value is string stringValue)
        {
            return stringValue;
        }
        return null;
    }

    /// <summary>
    /// Retrieves an array setting from the request options
    /// </summary>
    /// <param name="request">AI request</param>
    /// <param name="key">Setting key</param>
    /// <returns>String array or null</returns>
    private static string[]? GetArraySetting(AIRequest request, string key)
    {
        // Only a string[] is accepted, so a list or any other collection type yields null.
        if (request.Options?.Settings.TryGetValue(key, out var value) == true && value is string[] arrayValue)
        {
            return arrayValue;
        }
        return null;
    }

    private static string? NormalizeOptionalValue(string? value)
    {
        return string.IsNullOrWhiteSpace(value) ? null : value.Trim();
    }
}

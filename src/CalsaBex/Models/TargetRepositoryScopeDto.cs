namespace CalsaBex.Models;

/// <summary>
/// Selects every repository of a project at once instead of listing them, with one access level
/// ("write" or "read") for all of them.
/// </summary>
public sealed class TargetRepositoryScopeDto
{
    public string Mode { get; set; } = string.Empty;
    public string AccessType { get; set; } = string.Empty;

    /// <summary>
    /// Returns the first problem with the scope as a message naming fieldPath, or null when the
    /// scope is usable. Access types are compared exactly.
    /// </summary>
    public static string? Validate(TargetRepositoryScopeDto? scope, string fieldPath)
    {
        if (scope is null)
        {
            return $"{fieldPath} is required.";
        }

        if (string.IsNullOrWhiteSpace(scope.Mode))
        {
            return $"{fieldPath}.mode is required.";
        }

        return scope.AccessType is "write" or "read"
            ? null
            : $"{fieldPath}.accessType '{scope.AccessType}' is not supported. Expected 'write' or 'read'.";
    }
}

namespace CalsaBex.Models;

/// <summary>
/// Temporary compatibility helpers so introducing typed IDs in models does not
/// immediately require every persistence converter to understand the new structs.
/// </summary>
public static class IdentifierCompatibilityExtensions {
    /// <summary>
    /// Short-circuits on an uninitialized value before reading Value; only an exact ordinal match
    /// with Empty counts as unusable.
    /// </summary>
    public static bool HasUsableValue(this CessionId value)
        => value.IsInitialized()
           && !string.Equals(value.Value, CessionId.Empty.Value, StringComparison.Ordinal);

    public static bool HasUsableValue(this SessionId value)
        => value.IsInitialized()
           && !string.Equals(value.Value, SessionId.Empty.Value, StringComparison.Ordinal);

    /// <summary>
    /// A null value counts as unusable.
    /// </summary>
    public static bool HasUsableValue(this SessionId? value)
        => value is { } sessionId && sessionId.HasUsableValue();
}

namespace CalsaBex.Application.Services;

/// <summary>
/// A problem found while loading or managing a task preset plugin: a stable code, a message for
/// people, and the plugin path it concerns.
/// </summary>
public sealed record PresetTaskPluginDiagnostic(string Code, string Message, string? Path);

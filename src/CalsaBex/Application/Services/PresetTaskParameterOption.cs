namespace CalsaBex.Application.Services;

/// <summary>
/// One allowed value of a schema parameter, with its localized label.
/// </summary>
public sealed record PresetTaskParameterOption(string Value, string Label);

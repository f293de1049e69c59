using CalsaBex.Application.Contracts.Configuration;

namespace CalsaBex.Application.Services;

/// <summary>
/// The agent CLI presets loaded from the preset file, with the file they came from.
/// </summary>
public sealed record HeroAgentCliPresetSnapshot(string FilePath, IReadOnlyList<HeroAgentCliSettingConfiguration> Items);

/// <summary>
/// The main profession presets loaded from the preset file, with the file they came from.
/// </summary>
public sealed record HeroPrimaryProfessionPresetSnapshot(string FilePath, IReadOnlyList<HeroPrimaryProfessionSettingConfiguration> Items);

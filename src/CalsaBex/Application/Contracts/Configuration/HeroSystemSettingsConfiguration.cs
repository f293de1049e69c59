using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Configuration;

/// <summary>
/// The App:HeroSettings section; HeroSystemSettingsConfigurationValidator requires both lists to be
/// non-empty.
/// </summary>
public class HeroSystemSettingsConfiguration
{
    public List<HeroPrimaryProfessionSettingConfiguration> PrimaryProfessions { get; set; } = [];
    public List<HeroSecondaryProfessionSettingConfiguration> SecondaryProfessions { get; set; } = [];
}

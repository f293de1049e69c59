using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Configuration;

public class HeroSystemSettingsConfiguration
{
    public List<string> PrimaryProfessions { get; set; } = [];
    public List<string> SecondaryProfessions { get; set; } = [];
}

using CalsaBex.CalreroInputStorage.Options;

namespace CalsaBex.Application.Contracts.Configuration;

/// <summary>
/// The "App" section of the settings, with the subsections the host binds from it.
/// </summary>
public class AppConfiguration
{
    public HeroSystemSettingsConfiguration? HeroSettings { get; set; }

    public DocumentSubjectThemesConfiguration? DocumentSubjectThemes { get; set; }

    public QuavazoStatisticsOptions? QuavazoStatistics { get; set; }

    public CalreroInputStorageOptions? CalreroInputStorage { get; set; }
}

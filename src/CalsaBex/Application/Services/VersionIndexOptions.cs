namespace CalsaBex.Application.Services;

/// <summary>
/// Options for locating the version index.
/// </summary>
public class VersionIndexOptions
{
    /// <summary>
    /// Configuration section name these options are bound from.
    /// </summary>
    public const string SectionName = "VersionIndex";

    public string IndexUrl { get; set; } = "https://versions.example/server/index.json";
}

namespace CalsaBex.Application.Contracts.Configuration;

/// <summary>
/// Settings of the QuavaZo game driver, bound from the "App:QuavazoGameDriver" section.
/// </summary>
public class QuavazoGameDriverConfiguration
{
    public const string SectionName = "App:QuavazoGameDriver";

    /// <summary>
    /// When false, the driver is not activated at startup and plays no rounds.
    /// </summary>
    public bool Enabled { get; set; } = true;

    /// <summary>
    /// Seconds between probes, unless the debug settings override it.
    /// </summary>
    public int ProbeIntervalSeconds { get; set; } = 60;

    /// <summary>
    /// Seconds a planned round waits for its acknowledgement.
    /// </summary>
    public int AckWindowSeconds { get; set; } = 30;

    /// <summary>
    /// Range of power, in millions, that one round consumes.
    /// </summary>
    public long MinConsumePowerM { get; set; } = 1;

    public long MaxConsumePowerM { get; set; } = 10;

    /// <summary>
    /// Power that one adventure entry costs.
    /// </summary>
    public long AdventureEntryCostPower { get; set; } = 1_000_000L;
}

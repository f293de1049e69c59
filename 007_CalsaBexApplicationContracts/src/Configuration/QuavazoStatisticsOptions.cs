namespace CalsaBex.Application.Contracts.Configuration;

public class QuavazoStatisticsOptions
{
    public string DatabasePath { get; set; } = string.Empty;
    public string DefaultRange { get; set; } = string.Empty;
    public int MaxRangeHours { get; set; }
}

/*
 * Settings for timeline shard storage: the shard folder (a relative path by default), whether WAL
 * is used, and the busy timeout in milliseconds.
 */
namespace CalsaBex.HistoricalTimeline.Options;

public class HistoricalTimelineOptions
{
    public const string SectionName = "HistoricalTimeline";
    public const string DefaultRelativeDirectoryPath = "./saves/save0/data/historical-timeline";

    public string DirectoryPath { get; set; } = DefaultRelativeDirectoryPath;

    public bool UseWalMode { get; set; } = true;

    public int BusyTimeoutMs { get; set; } = 5000;
}

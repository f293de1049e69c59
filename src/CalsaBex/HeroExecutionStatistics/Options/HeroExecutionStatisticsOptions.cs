/*
 * Settings for the statistics shards, under the section named by SectionName: where shard files
 * live, whether WAL is on, and how long to wait on locks.
 */
namespace CalsaBex.HeroExecutionStatistics.Options;

public class HeroExecutionStatisticsOptions
{
    public const string SectionName = "HeroExecutionStatistics";
    public const string DefaultDirectoryPath = "./saves/save0/data/hero-execution-statistics";

    public string DirectoryPath { get; set; } = DefaultDirectoryPath;

    public bool UseWalMode { get; set; } = true;

    public int BusyTimeoutMs { get; set; } = 5000;
}

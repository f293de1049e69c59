/*
 * Settings for hero history shard storage: the folder holding the shard files, whether WAL
 * journaling is on, and the SQLite busy timeout in milliseconds.
 */
using Microsoft.Extensions.Logging;

namespace CalsaBex.HeroHistoryStorage.Options;

public class HeroHistoryStorageOptions
{
    public const string SectionName = "HeroHistoryStorage";
    public const string DefaultDirectoryPath = "./saves/save0/data/hero-history";

    public string DirectoryPath { get; set; } = DefaultDirectoryPath;

    public bool UseWalMode { get; set; } = true;

    public int BusyTimeoutMs { get; set; } = 5000;
}

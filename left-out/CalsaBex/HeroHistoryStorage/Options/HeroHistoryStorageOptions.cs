/*
 * Holds the directory for shard files, a WAL mode flag and a busy timeout in milliseconds for the
 * hero history store.
 */
namespace CalsaBex.HeroHistoryStorage.Options;

public class HeroHistoryStorageOptions
{
    public const string SectionName = "HeroHistoryStorage";

    public string DirectoryPath { get; set; } = "./data/hero-history";
    public bool UseWalMode { get; set; } = true;
    public int BusyTimeoutMs { get; set; } = 5000;
}

/*
 * Settings for the debug database, with SectionName naming their configuration section. The
 * defaults give a SQLite file under ./data, 90-day retention, a 500 MB size warning and automatic
 * cleanup.
 */
namespace CalsaBex.DebugData.Options;

public class DebugDatabaseOptions
{
    public const string SectionName = "DebugDatabase";

    public bool Enabled { get; set; } = true;
    /// <summary>
    /// The repository derives the file path by removing "Data Source=", so this string should hold
    /// only that key.
    /// </summary>
    public string ConnectionString { get; set; } = "Data Source=./data/debug.db";
    public bool AutoCreateSchema { get; set; } = true;
    public int RetentionDays { get; set; } = 90;
    public int MaxDatabaseSizeMB { get; set; } = 500;
    public int WriteTimeout { get; set; } = 5000;
    public int QueryTimeout { get; set; } = 30000;
    public int MaxConcurrentWriters { get; set; } = 10;
    public bool AutoCleanup { get; set; } = true;
}

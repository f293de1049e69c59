namespace CalsaBex.Data.Relational;

public class DatabaseOptions
{
    public const string SectionName = "Database";

    /// <summary>
    /// Selects the database provider implementation. Defaults to <see cref="DatabaseProvider.Sqlite"/>.
    /// </summary>
    public DatabaseProvider Provider { get; set; }

    public bool AutoMigrateDatabase { get; set; } = true;

    public bool AutoRunDbUpMigrations { get; set; } = true;
    public bool AutoSeedData { get; set; } = true;
    public int MigrationTimeoutSeconds { get; set; } = 300;
}

public enum DatabaseProvider
{
    /// <summary>
    /// Sqlite is 0, so an unset Provider already selects it, as the summary states.
    /// </summary>
    Sqlite = 0
}

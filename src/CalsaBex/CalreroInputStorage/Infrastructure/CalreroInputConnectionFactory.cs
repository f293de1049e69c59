/*
 * Opens SQLite connections to the input message database and sets the schema up once per factory
 * instance before the first connection is handed out. OpenConnectionAsync returns a plain open
 * connection, and CreateAsync wraps one in a LinqToDB DataConnection.
 */
using LinqToDB;
using LinqToDB.Data;
using LinqToDB.DataProvider.SQLite;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Options;
using CalsaBex.CalreroInputStorage.Options;

namespace CalsaBex.CalreroInputStorage.Infrastructure;

public class CalreroInputConnectionFactory
{
    private readonly CalreroInputStorageOptions _options;
    private readonly CalreroInputSchemaInitializer _schemaInitializer;
    /// <summary>
    /// Lets only one caller run the schema setup at a time, while _initialized records that the
    /// setup succeeded.
    /// </summary>
    private readonly SemaphoreSlim _initializationLock = new(1, 1);
    private bool _initialized;

    public CalreroInputConnectionFactory(
        IOptions<CalreroInputStorageOptions> options,
        CalreroInputSchemaInitializer schemaInitializer)
    {
        _options = options.Value;
        _schemaInitializer = schemaInitializer;
    }

    /// <summary>
    /// The path goes into the string as it is, so unless it is absolute it is relative to the
    /// process's working directory.
    /// </summary>
    public string BuildConnectionString()
        => $"Data Source={_options.DatabasePath}";

    /// <summary>
    /// The schema is set up on the first open; a failed setup is tried again on the next one.
    /// </summary>
    public async Task<SqliteConnection> OpenConnectionAsync(CancellationToken cancellationToken = default)
    {
        var connectionString = BuildConnectionString();
        if (!_initialized)
        {
            await _initializationLock.WaitAsync(cancellationToken);
            try
            {
                // Checked again inside the lock, because a caller that waited may find another
                // caller has already finished the setup.
                if (!_initialized)
                {
                    await _schemaInitializer.InitializeAsync(connectionString, cancellationToken);
                    // Set only after InitializeAsync returns; if it throws, the finally still
                    // releases the lock and the flag stays false.
                    _initialized = true;
                }
            }
            finally
            {
                _initializationLock.Release();
            }
        }

        var connection = new SqliteConnection(connectionString);
        await connection.OpenAsync(cancellationToken);
        return connection;
    }

    /// <summary>
    /// The returned connection owns the open SQLite connection; callers dispose it.
    /// </summary>
    internal async Task<DataConnection> CreateAsync(CancellationToken cancellationToken = default)
    {
        var connection = await OpenConnectionAsync(cancellationToken);
        return new DataConnection(new DataOptions().UseConnection(SQLiteTools.GetDataProvider(), connection, disposeConnection: true));
    }
}

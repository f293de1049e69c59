/*
 * Provides a pre-migration step that does no work: PreMigrateAsync logs that it was skipped and
 * returns a completed, successful MigrationResult with no applied scripts.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace CalsaBex.Data.EntityFrameworkCore;

public class DbUpMigrator
{
    private readonly ILogger<DbUpMigrator> _logger;
    public DbUpMigrator(ILogger<DbUpMigrator> logger) => _logger = logger;
    /// <summary>
    /// timeoutSeconds is only written to the log, and the returned task is already complete.
    /// </summary>
    public Task<MigrationResult> PreMigrateAsync(int timeoutSeconds = 300)
    {
        _logger.LogInformation(
            "DbUp pre-migrations skipped for the SQLite-only runtime (timeoutSeconds={TimeoutSeconds}).",
            timeoutSeconds);
        return Task.FromResult(new MigrationResult { Successful = true, AppliedScripts = new(), Error = null });
    }
}
public class MigrationResult
{
    public bool Successful { get; set; }
    /// <summary>
    /// Stays null whenever Successful is true.
    /// </summary>
    public Exception Error { get; set; }
    public System.Collections.Generic.List<string> AppliedScripts { get; set; } = new();
}

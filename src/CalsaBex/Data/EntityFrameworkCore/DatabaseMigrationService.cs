/*
 * Runs startup database migration in two phases, each gated by its own DatabaseOptions flag: DbUp
 * pre-migrations first, then the EF Core schema migrator with optional data seeding. MigrateAsync
 * first logs the provider and the "Default" connection string with its password hidden. If
 * pre-migration throws, the EF Core phase is never reached. Both phases log errors and rethrow, so
 * callers still see each failure.
 */
using System.Text.RegularExpressions;

using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using CalsaBex.Data.Relational;

using Volo.Abp.Data;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Services;

namespace CalsaBex.Data.EntityFrameworkCore;

[AutoConstructor]
public partial class DatabaseMigrationService : DomainService
{
    readonly DbUpMigrator _dbUpMigrator;
    readonly IOptions<DatabaseOptions> _options;
    readonly ILogger<DatabaseMigrationService> _logger;
    readonly IConfiguration _configuration;
    readonly IEntityFrameworkCoreCalsaBexDbContextSchemaMigrator _migrator;
    readonly IDataSeeder _dataSeeder;

    public async Task MigrateAsync()
    {
        var opts = _options.Value;
        _logger.LogInformation("Database Provider: {Provider}", opts.Provider);
        var masked = MaskConnectionString(_configuration.GetConnectionString("Default"));
        _logger.LogInformation("Database Connection: {ConnectionString}", masked);

        await PreMigrateAsync();
        await MigrateEfCoreAsync();
    }

    /// <summary>
    /// Null or empty input yields "(not set)" rather than an empty log value.
    /// </summary>
    private static string MaskConnectionString(string? connectionString)
    {
        if (string.IsNullOrEmpty(connectionString))
        {
            return "(not set)";
        }

        // Mask password if present
        var masked = connectionString;
        // The Contains check only skips the regex when neither key appears; the regex is itself
        // case-insensitive.
        if (masked.Contains("Password", StringComparison.OrdinalIgnoreCase) || masked.Contains("Pwd", StringComparison.OrdinalIgnoreCase))
        {
            // Group one keeps the key and equals sign, and the value up to the next semicolon is
            // replaced, so "Server=db;Pwd = abc;" becomes "Server=db;Pwd = ****;".
            masked = Regex.Replace(masked, @"((?:Password|Pwd)\s*=\s*)([^;]+)", "$1****", RegexOptions.IgnoreCase);
        }

        return masked;
    }

    private async Task MigrateEfCoreAsync()
    {
        var dbOptions = _options.Value;

        // Check if auto-migration is enabled
        if (dbOptions.AutoMigrateDatabase)
        {
            try
            {
                _logger.LogInformation("Auto-migration enabled. Starting database migration...");

                // Run migrations
                await _migrator.MigrateAsync();

                // Optionally seed data after migration
                if (dbOptions.AutoSeedData)
                {
                    _logger.LogInformation("Seeding data...");
                    // Seeding sits inside the auto-migration branch, so AutoSeedData has no effect
                    // when AutoMigrateDatabase is false.
                    await _dataSeeder.SeedAsync();
                    _logger.LogInformation("Data seeding completed successfully");
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Database migration failed");
                // A bare throw keeps the original stack trace after logging.
                throw;
            }
        }
        else
        {
            _logger.LogInformation("Auto-migration disabled. Skipping database migration");
        }
    }

    private async Task PreMigrateAsync()
    {
        var dbOptions = _options.Value;

        // Check if DbUp pre-migrations are enabled
        if (dbOptions.AutoRunDbUpMigrations)
        {
            try
            {
                _logger.LogInformation("DbUp migrations enabled. Starting DbUp migration...");

                var result = await _dbUpMigrator.PreMigrateAsync(dbOptions.MigrationTimeoutSeconds);
                if (!result.Successful)
                {
                    // An unsuccessful result is turned into an exception, with DbUp's error as the
                    // inner exception, so it takes the same log-and-rethrow path as a thrown
                    // failure.
                    throw new InvalidOperationException($"DbUp migration failed: {result.Error?.Message}", result.Error);
                }

                _logger.LogInformation("DbUp migrations completed successfully");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "DbUp migration failed");
                throw;
            }
        }
        else
        {
            _logger.LogInformation("DbUp migrations disabled. Skipping DbUp migration");
        }
    }
}

/*
 * Builds a PostgreSQL-backed CalsaBexDbContext for EF Core design-time tools. It searches a few
 * folders relative to the current directory for one holding appsettings.yml, layers YAML
 * configuration files from there, and reads the "Default" connection string, failing early if
 * either the folder or the string is missing.
 */
using System;
using System.IO;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;
using Microsoft.Extensions.Configuration;

namespace CalsaBex.Data.EntityFrameworkCore;

/// <summary>
/// Design-time factory for CalsaBexDbContext used by EF Core tools (migrations, etc).
/// </summary>
public class CalsaBexDbContextFactory : IDesignTimeDbContextFactory<CalsaBexDbContext>
{
    public CalsaBexDbContext CreateDbContext(string[] args)
    {
        var currentDir = Directory.GetCurrentDirectory();
        string basePath = null;
        // Candidates are tried in order and the first one that contains appsettings.yml wins. For
        // example, running from src/CalsaBex.Data resolves the first entry to src/CalsaBex.Web.
        var possiblePaths = new[]
        {
            Path.Combine(currentDir, "..", "CalsaBex.Web"),
            Path.Combine(currentDir, "..", "..", "src", "CalsaBex.Web"),
            Path.Combine(currentDir, "..", "..", "..", "src", "CalsaBex.Web")
        };

        foreach (var path in possiblePaths)
        {
            var fullPath = Path.GetFullPath(path);
            if (Directory.Exists(fullPath) && File.Exists(Path.Combine(fullPath, "appsettings.yml")))
            {
                basePath = fullPath;
                break;
            }
        }

        if (basePath == null)
        {
            // The message lists the candidates in their unresolved relative form, not the full
            // paths checked.
            throw new InvalidOperationException(
                $"Could not find CalsaBex.Web directory with appsettings.yml. Searched: {string.Join(", ", possiblePaths)}");
        }

        // Later files override keys from earlier ones. Only appsettings.yml is required; the
        // Development and Local files are applied when present.
        var configuration = new ConfigurationBuilder()
            .SetBasePath(basePath)
            .AddYamlFile("appsettings.yml", optional: false, reloadOnChange: true)
            .AddYamlFile("appsettings.Development.yml", optional: true, reloadOnChange: true)
            .AddYamlFile("appsettings.Local.yml", optional: true, reloadOnChange: true)
            .Build();

        var builder = new DbContextOptionsBuilder<CalsaBexDbContext>();

        var connectionString = configuration.GetConnectionString("Default");
        if (string.IsNullOrEmpty(connectionString))
        {
            throw new InvalidOperationException("Could not find 'Default' connection string in configuration.");
        }

        // Migrations are assigned to the assembly containing this factory rather than the default
        // assembly of the context type.
        builder.UseNpgsql(connectionString, b => b.MigrationsAssembly(typeof(CalsaBexDbContextFactory).Assembly.FullName));
        return new CalsaBexDbContext(builder.Options);
    }
}

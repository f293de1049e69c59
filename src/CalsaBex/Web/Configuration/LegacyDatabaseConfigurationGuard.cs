/*
 * Stops startup when configuration still points at PostgreSQL. A Database:Provider other than
 * sqlite, or a default connection string carrying a Host key, raises InvalidOperationException
 * whose message names the offending setting and shows a SQLite example; the banner rethrows that
 * exception type so the error is not swallowed.
 */
using System.Text.RegularExpressions;
using Microsoft.Extensions.Configuration;

namespace CalsaBex.Web.Configuration;

internal static partial class LegacyDatabaseConfigurationGuard
{
    public static void ValidateOrThrow(IConfiguration configuration)
    {
        ArgumentNullException.ThrowIfNull(configuration);

        var provider = configuration["Database:Provider"]?.Trim();
        // A missing or blank provider passes; the value is trimmed and compared ignoring case, so
        // " SQLite " is accepted.
        if (!string.IsNullOrWhiteSpace(provider) &&
            !string.Equals(provider, "sqlite", StringComparison.OrdinalIgnoreCase))
        {
            throw new InvalidOperationException(
                "PostgreSQL support has been removed from tallatia-core.\n\n" +
                $"Unsupported configuration:\n  Database:Provider={provider}\n\n" +
                "Remove Database:Provider or set it to \"sqlite\", then configure ConnectionStrings:Default with a SQLite connection string such as:\n" +
                "  Data Source=./saves/save0/config/tallatia.db");
        }

        var connectionString = configuration.GetConnectionString("Default");
        // A missing or blank connection string passes; only the Host key check below can reject
        // it.
        if (!string.IsNullOrWhiteSpace(connectionString) &&
            PostgreSqlHostPattern().IsMatch(connectionString))
        {
            throw new InvalidOperationException(
                "PostgreSQL support has been removed from tallatia-core.\n\n" +
                $"Detected a PostgreSQL-style ConnectionStrings:Default value:\n  {MaskConnectionString(connectionString)}\n\n" +
                "Replace ConnectionStrings:Default with a SQLite connection string such as:\n" +
                "  Data Source=./saves/save0/config/tallatia.db");
        }
    }

    /// <summary>
    /// Matches Host= at the start or after a semicolon with spaces allowed, so "Server=x; host =
    /// db" matches while "MyHost=db" does not.
    /// </summary>
    [GeneratedRegex(@"(^|;)\s*Host\s*=", RegexOptions.IgnoreCase | RegexOptions.Compiled)]
    private static partial Regex PostgreSqlHostPattern();

    private static string MaskConnectionString(string connectionString)
    {
        // Replaces every Password= value up to the next semicolon, so
        // "Host=db;Password=abc;Port=5" prints as "Host=db;Password=****;Port=5", keeping the
        // key's original casing.
        return Regex.Replace(
            connectionString,
            @"(Password=)([^;]+)",
            "$1****",
            RegexOptions.IgnoreCase);
    }
}

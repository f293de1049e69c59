/*
 * Does a single open and close of the statistics database, so that startup rather than the first
 * request pays for the folder and table setup done by the connection factory's first open.
 */
using Microsoft.Extensions.Logging;

namespace CalsaBex.QuavazoStatistics.Infrastructure;

public class QuavazoStatisticsStartupInitializer
{
    private readonly QuavazoStatisticsConnectionFactory _connectionFactory;
    private readonly ILogger<QuavazoStatisticsStartupInitializer> _logger;

    public QuavazoStatisticsStartupInitializer(
        QuavazoStatisticsConnectionFactory connectionFactory,
        ILogger<QuavazoStatisticsStartupInitializer> logger)
    {
        _connectionFactory = connectionFactory;
        _logger = logger;
    }

    /// <summary>
    /// Opens the database once so that its file and schema exist before the first request.
    /// </summary>
    public async Task InitializeAsync(CancellationToken cancellationToken = default)
    {
        // The connection is disposed at once; only the factory's one-time setup matters here, and
        // a failure to open propagates to the caller.
        await using var connection = await _connectionFactory.OpenConnectionAsync(cancellationToken);
        _logger.LogInformation("QuavaZo statistics database is ready at {Path}", _connectionFactory.DatabasePath);
    }
}

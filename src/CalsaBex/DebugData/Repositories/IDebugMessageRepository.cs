/*
 * Declares storage for captured debug messages. A message is added together with its exception log
 * and the call returns a long. Messages can be read back by id, by platform, by date range, by
 * exception type, or through QueryAsync with optional filters. Old rows can be removed by cutoff
 * date, rows can be counted, and the size of the database file can be read synchronously.
 */
using CalsaBex.DebugData.Entities;

namespace CalsaBex.DebugData.Repositories;

public interface IDebugMessageRepository
{
    Task<long> AddAsync(DebugMessage debugMessage, ExceptionLog exceptionLog, CancellationToken cancellationToken = default);
    Task<DebugMessage?> GetByIdAsync(long id, CancellationToken cancellationToken = default);
    Task<List<DebugMessage>> GetByPlatformAsync(string platform, CancellationToken cancellationToken = default);
    Task<List<DebugMessage>> GetByDateRangeAsync(DateTime startDate, DateTime endDate, CancellationToken cancellationToken = default);
    Task<List<DebugMessage>> GetByExceptionTypeAsync(string exceptionType, CancellationToken cancellationToken = default);
    Task<List<DebugMessage>> QueryAsync(
        string? platform = null,
        DateTime? startDate = null,
        DateTime? endDate = null,
        string? exceptionType = null,
        CancellationToken cancellationToken = default);
    Task<int> DeleteOlderThanAsync(DateTime cutoffDate, CancellationToken cancellationToken = default);
    Task<int> GetCountAsync(CancellationToken cancellationToken = default);
    long GetDatabaseFileSize();
}

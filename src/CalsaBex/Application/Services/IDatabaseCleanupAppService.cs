/*
 * Reports the active save's database location and size, and purges archived sessions, returning
 * deleted counts and any error inside the result.
 */
using System.Threading;
using System.Threading.Tasks;
using CalsaBex.Application.Contracts.Dto.DataManagement;

namespace CalsaBex.Application.Services;

public interface IDatabaseCleanupAppService
{
    Task<DatabaseInfoDto> GetDatabaseInfoAsync(CancellationToken cancellationToken = default);

    Task<CleanArchivedResultDto> CleanArchivedSessionsAsync(CancellationToken cancellationToken = default);
}

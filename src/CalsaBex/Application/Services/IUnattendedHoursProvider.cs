/*
 * Supplies unattended-hours settings asynchronously; it takes no input, only an optional
 * cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;

namespace CalsaBex.Application.Services;

public interface IUnattendedHoursProvider
{
    Task<UnattendedHoursSettings> GetAsync(CancellationToken cancellationToken = default);
}

/*
 * Lists saga overviews; the project id is nullable, so a call may omit it.
 */
using System.Threading;
using System.Threading.Tasks;

namespace CalsaBex.Application.Contracts.Sagas;

public interface ISagaOverviewAppService
{
    Task<SagaOverviewListDto> ListAsync(
        System.Guid? projectId, CancellationToken cancellationToken = default);
}

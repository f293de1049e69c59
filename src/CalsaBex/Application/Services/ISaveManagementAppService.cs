/*
 * Lists the available saves and switches the active one from a request DTO, returning an
 * activation result.
 */
using System.Threading;
using System.Threading.Tasks;
using CalsaBex.Application.Contracts.Dto.DataManagement;

namespace CalsaBex.Application.Services;

public interface ISaveManagementAppService
{
    Task<SaveCatalogDto> GetSaveCatalogAsync(CancellationToken cancellationToken = default);

    Task<ActivateSaveResultDto> ActivateSaveAsync(
        ActivateSaveRequestDto input, CancellationToken cancellationToken = default);
}

using System.Threading;
using System.Threading.Tasks;
using CalsaBex.Application.Contracts.Sessions;
using CalsaBex.Models;

namespace CalsaBex.Application.Contracts;

public interface ISessionCalreroTaskAppService
{
    /// <summary>
    /// The current entry point; CreateLegacyCalreroTask serves the legacy contract.
    /// </summary>
    Task<SessionResponseDto> CreateCalreroTask(
        CreateCalreroTaskSessionRequest request,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Creates a soft-deprecated domain session while keeping the legacy Platform contract intact.
    /// </summary>
    Task<SessionResponseDto> CreateLegacyCalreroTask(
        CreateCalreroTaskSessionRequest request,
        CancellationToken cancellationToken = default);
}

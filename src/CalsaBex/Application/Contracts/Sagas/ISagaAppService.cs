using System.Threading;
using System.Threading.Tasks;

namespace CalsaBex.Application.Contracts.Sagas;

/// <summary>
/// General-purpose substrate reader that streams a Saga's on-disk
/// <c>goal.md</c>, <c>research.md</c>, <c>acceptance.md</c>, or
/// <c>progress.md</c> through the backend boundary. The method returns a
/// non-row business DTO payload; routing and auth remain in the Host.
/// </summary>
public interface ISagaAppService
{
    /// <summary>
    /// Builds the header summary for the Saga identified by
    /// <paramref name="sagaId"/>. Returns an unauthorized summary when the
    /// caller lacks read access, and a degraded/empty summary when the
    /// substrate is missing or unreadable.
    /// </summary>
    Task<SagaSummaryDto> GetSagaSummaryAsync(
        System.Guid projectId, string sagaId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns one of the four substrate documents for the Saga, redacted,
    /// size-capped, and labelled with its trust level.
    /// </summary>
    Task<SagaFileDto> GetSagaFileAsync(
        System.Guid projectId, string sagaId, SagaFileKind kind,
        CancellationToken cancellationToken = default);
}

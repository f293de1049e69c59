#pragma warning disable CS8618
#nullable disable
using CalsaBex.Application.Contracts.Sessions;
using CalsaBex.Models;

namespace CalsaBex.Application.Services
{
    public interface ICalreroTaskSessionCreationService
    {
        /// <summary>
        /// The optional gate comes after the cancellation token, so callers have to name it or
        /// supply the token.
        /// </summary>
        Task<CalreroTaskSessionCreationResult> CreateAsync(
            CreateCalreroTaskSessionRequest request,
            Guid? ownerUserId = null,
            SessionOrigin? origin = null,
            CancellationToken cancellationToken = default,
            CalreroTaskPreDispatchGate? preDispatchGate = null);
    }

    /// <summary>
    /// Optional narrow pre-dispatch gate. Callers that need extra authorization can
    /// run a quick cancellation-independent check before the zero-cost occurrence
    /// phase begins; the authoritative gate runs again before any AI dispatch or
    /// blocking preflight, so a slow preflight cannot make a stale action run later.
    /// </summary>
    public delegate Task<bool> CalreroTaskPreDispatchGate(CalreroTaskPreDispatchContext context);
}

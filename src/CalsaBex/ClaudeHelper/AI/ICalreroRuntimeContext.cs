using System.Threading;
using System.Threading.Tasks;

namespace CalsaBex.ClaudeHelper.AI;

/// <summary>
/// Provides TallaTia runtime facts for AI execution.
/// This service supplies read-only information about the current TallaTia environment.
/// </summary>
public interface ICalreroRuntimeContext
{
    /// <summary>
    /// Gets the current TallaTia runtime facts asynchronously.
    /// </summary>
    /// <param name="cancellationToken">Cancellation token for async operations.</param>
    /// <returns>A task that resolves to the CalreroRuntimeFacts for the current environment.</returns>
    Task<CalreroRuntimeFacts> GetFactsAsync(CancellationToken cancellationToken = default);
}

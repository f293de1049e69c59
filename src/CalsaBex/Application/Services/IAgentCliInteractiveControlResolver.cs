/*
 * Answers two per-executor questions asynchronously: whether interactive control is enabled for a
 * provider type, and whether non-interactive hints should be omitted.
 */
using CalsaBex.Models;

namespace CalsaBex.Application.Services;

public interface IAgentCliInteractiveControlResolver
{
    Task<bool> IsInteractiveControlEnabledAsync(
        AIProviderType executorType,
        CancellationToken cancellationToken = default);

    Task<bool> ShouldOmitNonInteractiveHintsAsync(
        AIProviderType executorType,
        CancellationToken cancellationToken = default);
}

using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Application;

/// <summary>
/// Composes the read-only Hero game scene snapshot from existing CalsaBex query services.
/// </summary>
public interface IHeroGameSceneComposer
{
    /// <summary>
    /// Callers may omit the token; default means the call cannot be cancelled.
    /// </summary>
    Task<HeroGameSceneSnapshotDto> GetGameSceneAsync(CancellationToken cancellationToken = default);
}

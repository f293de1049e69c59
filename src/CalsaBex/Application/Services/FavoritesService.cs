using System.Text.Json;
using CalsaBex.Application.Contracts.Dto;
using Volo.Abp;
using Volo.Abp.DependencyInjection;

namespace CalsaBex.Application.Services;

/// <summary>
/// A null session id means the server default workspace; any other id names a session workspace
/// and is checked as a path token by the store. New favorites get a fresh id.
/// </summary>
public sealed class FavoritesService(IFavoritesStore store) : IFavoritesService, ITransientDependency
{
    public async Task<IReadOnlyList<FavoriteDto>> ListAsync(string catalogId, string? sessionId = null, CancellationToken cancellationToken = default)
    {
        var envelopes = await store.ListAsync(catalogId, sessionId, cancellationToken);
        return envelopes.Select(ToDto).ToList();
    }

    public async Task<FavoriteDto?> GetAsync(string catalogId, string favoriteId, string? sessionId = null, CancellationToken cancellationToken = default)
    {
        var envelope = await store.ReadAsync(catalogId, favoriteId, sessionId, cancellationToken);
        return envelope is null ? null : ToDto(envelope);
    }

    public async Task<FavoriteDto> CreateAsync(CreateFavoriteRequestDto input, CancellationToken cancellationToken = default)
    {
        var envelope = new FavoriteEnvelope(
            store.ValidateToken(input.CatalogId, nameof(input.CatalogId)),
            Guid.NewGuid().ToString("N"),
            input.SessionId is null ? null : store.ValidateToken(input.SessionId, nameof(input.SessionId)),
            RequirePayload(input.Payload));
        await store.WriteAsync(envelope, cancellationToken);
        return ToDto(envelope);
    }

    /// <summary>
    /// Returns null when no favorite has this id in the catalog and scope.
    /// </summary>
    public async Task<FavoriteDto> UpdateAsync(string catalogId, string favoriteId, UpdateFavoriteRequestDto input, string? sessionId = null, CancellationToken cancellationToken = default)
    {
        var existing = await store.ReadAsync(catalogId, favoriteId, sessionId, cancellationToken);
        if (existing is null)
        {
            return null!;
        }

        var updated = existing with { Payload = RequirePayload(input.Payload) };
        await store.WriteAsync(updated, cancellationToken);
        return ToDto(updated);
    }

    public Task<bool> DeleteAsync(string catalogId, string favoriteId, string? sessionId = null, CancellationToken cancellationToken = default) =>
        store.DeleteAsync(catalogId, favoriteId, sessionId, cancellationToken);

    private static JsonElement RequirePayload(JsonElement payload) =>
        payload.ValueKind is JsonValueKind.Undefined or JsonValueKind.Null
            ? throw new BusinessException(FavoritesErrors.FavoriteInvalid, "A favorite needs a payload.")
            : payload.Clone();

    private static FavoriteDto ToDto(FavoriteEnvelope envelope) => new()
    {
        Id = envelope.FavoriteId,
        CatalogId = envelope.CatalogId,
        SessionId = envelope.SessionId,
        Payload = envelope.Payload
    };
}

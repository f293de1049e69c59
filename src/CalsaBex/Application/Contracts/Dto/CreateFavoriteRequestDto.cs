/*
 * Request to create a favorite in a catalog, optionally scoped to a session, with a raw JSON
 * payload.
 */
using System.Text.Json;

namespace CalsaBex.Application.Contracts.Dto;

public class CreateFavoriteRequestDto
{
    public string CatalogId { get; set; } = string.Empty;
    public string? SessionId { get; set; }
    public JsonElement Payload { get; set; }
}

/*
 * Carries a favorite update as raw JSON, kept unparsed in a JsonElement.
 */
using System.Text.Json;

namespace CalsaBex.Application.Contracts.Dto;

public class UpdateFavoriteRequestDto
{
    public JsonElement Payload { get; set; }
}

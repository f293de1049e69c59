/*
 * A request body carrying a public balance; System.Text.Json collects any other JSON properties
 * into ExtraProperties instead of dropping them.
 */
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace CalsaBex.Application.Contracts.Dto;

public sealed class UpdateQuavazoDebugStateRequestDto
{
    public long PublicBalance { get; set; }

    [JsonExtensionData]
    public Dictionary<string, JsonElement>? ExtraProperties { get; set; }
}

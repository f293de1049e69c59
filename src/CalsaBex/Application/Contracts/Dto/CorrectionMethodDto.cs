/*
 * Two correction choices, Select (0) and Custom (1), which the attached enum converter writes to
 * JSON as strings rather than numbers.
 */
using System.Text.Json.Serialization;

namespace CalsaBex.Application.Contracts.Dto;

[JsonConverter(typeof(JsonStringEnumConverter))]
public enum CorrectionMethodDto
{
    [JsonPropertyName("select")]
    Select = 0,
    [JsonPropertyName("custom")]
    Custom = 1
}

/*
 * Holds one points grant as input data, serializable by Orleans through its Id tags and by
 * System.Text.Json under the listed names.
 */
using System;
using System.Text.Json.Serialization;
using Orleans;

namespace CalsaBex.Orleans;

[GenerateSerializer]
public class UserPointsGrantRequest
{
    /// <summary>
    /// Strings are nullable with no default, so a JSON body missing a field leaves it null, and any
    /// check must happen where the request is read.
    /// </summary>
    [Id(0)]
    [property: JsonPropertyName("userId")]
    public string? UserId { get; set; }

    [Id(1)]
    [property: JsonPropertyName("idempotencyKey")]
    public string? IdempotencyKey { get; set; }

    /// <summary>
    /// Signed long; nothing here restricts it to positive values.
    /// </summary>
    [Id(2)]
    [property: JsonPropertyName("amount")]
    public long Amount { get; set; }

    [Id(3)]
    [property: JsonPropertyName("sourceCategory")]
    public string? SourceCategory { get; set; }

    [Id(4)]
    [property: JsonPropertyName("sourceKind")]
    public string? SourceKind { get; set; }

    [Id(5)]
    [property: JsonPropertyName("rulesVersion")]
    public string? RulesVersion { get; set; }

    [Id(6)]
    [property: JsonPropertyName("occurredAtUtc")]
    public DateTime OccurredAtUtc { get; set; }
}

/*
 * Describes a user's current points state as Orleans- and JSON-serializable data.
 */
using System;
using System.Text.Json.Serialization;
using Orleans;

namespace CalsaBex.Orleans;

[GenerateSerializer]
public class UserPointsSnapshot
{
    [Id(0)]
    [property: JsonPropertyName("userId")]
    public string? UserId { get; set; }

    [Id(1)]
    [property: JsonPropertyName("balance")]
    public long Balance { get; set; }

    [Id(2)]
    [property: JsonPropertyName("rulesVersion")]
    public string? RulesVersion { get; set; }

    /// <summary>
    /// Nullable, unlike the batch result's timestamp, so a snapshot can carry no update time at
    /// all.
    /// </summary>
    [Id(3)]
    [property: JsonPropertyName("updatedAtUtc")]
    public DateTime? UpdatedAtUtc { get; set; }
}

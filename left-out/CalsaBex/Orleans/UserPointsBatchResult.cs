/*
 * Holds a per-user points outcome as plain data that Orleans serializes by the numeric Id tags and
 * System.Text.Json reads or writes under the camel-case names given; the two strings start empty
 * rather than null.
 */
using System;
using System.Text.Json.Serialization;
using Orleans;

namespace CalsaBex.Orleans;

[GenerateSerializer]
public class UserPointsBatchResult
{
    /// <summary>
    /// Orleans matches members by these Id numbers, not by name, so renumbering or reusing one
    /// breaks reading data written with the old numbering.
    /// </summary>
    [Id(0)]
    [property: JsonPropertyName("userId")]
    public string UserId { get; set; } = string.Empty;

    [Id(1)]
    [property: JsonPropertyName("balance")]
    public long Balance { get; set; }

    [Id(2)]
    [property: JsonPropertyName("appliedPoints")]
    public long AppliedPoints { get; set; }

    [Id(3)]
    [property: JsonPropertyName("appliedGrantCount")]
    public int AppliedGrantCount { get; set; }

    [Id(4)]
    [property: JsonPropertyName("duplicateGrantCount")]
    public int DuplicateGrantCount { get; set; }

    [Id(5)]
    [property: JsonPropertyName("rulesVersion")]
    public string RulesVersion { get; set; } = string.Empty;

    /// <summary>
    /// Nothing here sets or checks the DateTime Kind; the value is kept as assigned.
    /// </summary>
    [Id(6)]
    [property: JsonPropertyName("updatedAtUtc")]
    public DateTime UpdatedAtUtc { get; set; }
}

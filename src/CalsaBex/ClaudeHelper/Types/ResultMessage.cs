/*
 * Maps the JSON "result" line onto settable properties through its snake_case names. Type is a
 * getter with a fixed value, so deserialization cannot change it, and RawJson is kept out of the
 * JSON so the original line can be stored beside the parsed values.
 */
using System.Text.Json.Serialization;

namespace CalsaBex.ClaudeHelper.Types;

/// <summary>
/// The "result" line that closes each turn of a Claude Code run.
/// </summary>
public class ResultMessage : IMessage
{
    public string Type => "result";

    [JsonPropertyName("subtype")]
    public string? Subtype { get; set; }

    [JsonPropertyName("duration_ms")]
    public int DurationMs { get; set; }

    [JsonPropertyName("duration_api_ms")]
    public int DurationApiMs { get; set; }

    [JsonPropertyName("is_error")]
    public bool IsError { get; set; }

    [JsonPropertyName("num_turns")]
    public int NumTurns { get; set; }

    [JsonPropertyName("session_id")]
    public string? SessionId { get; set; }

    [JsonPropertyName("uuid")]
    public string? Uuid { get; set; }

    [JsonPropertyName("total_cost_usd")]
    public double? TotalCostUsd { get; set; }

    [JsonPropertyName("usage")]
    public Dictionary<string, object>? Usage { get; set; }

    [JsonPropertyName("result")]
    public string? Result { get; set; }

    /// <summary>
    /// Set apart from deserialization; JsonIgnore keeps it out of both reading and writing.
    /// </summary>
    [JsonIgnore]
    public string? RawJson { get; set; }
}

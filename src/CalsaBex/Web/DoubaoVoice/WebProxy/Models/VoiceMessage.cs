/*
 * Declares the message kinds and control commands used by the voice web proxy. Both enums use
 * JsonStringEnumConverter, so they are written as names rather than numbers.
 */
using System.Text.Json.Serialization;

namespace CalsaBex.Web.DoubaoVoice.WebProxy.Models;

[JsonConverter(typeof(JsonStringEnumConverter))]
public enum MessageType
{
    /// <summary>
    /// Each member carries a lowercase or snake_case wire name in JsonPropertyName.
    /// </summary>
    [JsonPropertyName("audio")] Audio,
    [JsonPropertyName("control")] Control,
    [JsonPropertyName("result")] Result,
    [JsonPropertyName("error")] Error,
    [JsonPropertyName("status")] Status,
    [JsonPropertyName("config")] Config,
    [JsonPropertyName("heartbeat")] Heartbeat,
    [JsonPropertyName("heartbeat_ack")] HeartbeatAck
}

[JsonConverter(typeof(JsonStringEnumConverter))]
public enum ControlCommand
{
    /// <summary>
    /// Command wire names use camelCase, unlike the snake_case heartbeat_ack above.
    /// </summary>
    [JsonPropertyName("startRecognition")] StartRecognition,
    [JsonPropertyName("endRecognition")] EndRecognition,
    [JsonPropertyName("pauseRecognition")] PauseRecognition,
    [JsonPropertyName("resumeRecognition")] ResumeRecognition
}

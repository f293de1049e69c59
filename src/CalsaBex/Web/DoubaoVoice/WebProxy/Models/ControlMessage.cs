using System.Text.Json;
using System.Text.Json.Serialization;

namespace CalsaBex.Web.DoubaoVoice.WebProxy.Models;

/// <summary>
/// WebSocket 控制消息（用于前端与服务端之间的文本消息通信）
/// </summary>
public class ControlMessage
{
    /// <summary>
    /// 消息类型
    /// </summary>
    public MessageType Type { get; set; }

    /// <summary>
    /// 消息载荷（不同类型消息有不同的载荷结构）
    /// </summary>
    public object? Payload { get; set; }

    /// <summary>
    /// 消息ID（用于请求-响应匹配）
    /// </summary>
    public string? MessageId { get; set; } = Guid.NewGuid().ToString();

    /// <summary>
    /// 时间戳（UTC ISO 8601 格式）
    /// </summary>
    public DateTime Timestamp { get; set; } = DateTime.UtcNow;

    /// <summary>
    /// 创建错误消息
    /// </summary>
    public static ControlMessage CreateError(
        string errorMessage,
        string errorCode = "",
        string? phase = null,
        string? sessionId = null,
        string? correlationId = null,
        string? closeReason = null,
        SessionCloseSummaryPayload? summary = null) =>
        new() 
        { 
            Type = MessageType.Error, 
            Payload = new ErrorPayload
            {
                ErrorMessage = errorMessage,
                ErrorCode = errorCode,
                Phase = phase,
                SessionId = sessionId,
                CorrelationId = correlationId,
                CloseReason = closeReason,
                Summary = summary
            }
        };

    /// <summary>
    /// 创建状态消息
    /// </summary>
    public static ControlMessage CreateStatus(
        string status,
        string sessionId,
        string? phase = null,
        bool? canRecord = null,
        int? readyTimeoutMs = null,
        string? correlationId = null,
        string? closeReason = null,
        SessionCloseSummaryPayload? summary = null) =>
        new()
        {
            Type = MessageType.Status,
            Payload = new StatusPayload
            {
                Status = status,
                SessionId = sessionId,
                Phase = phase,
                CanRecord = canRecord,
                ReadyTimeoutMs = readyTimeoutMs,
                CorrelationId = correlationId,
                CloseReason = closeReason,
                Summary = summary
            }
        };

    /// <summary>
    /// 创建识别结果消息
    /// </summary>
    public static ControlMessage CreateResult(RecognitionResultDto result) =>
        new() { Type = MessageType.Result, Payload = result };

    /// <summary>
    /// 创建心跳消息
    /// </summary>
    public static ControlMessage CreateHeartbeat() =>
        new() { Type = MessageType.Heartbeat, Payload = new HeartbeatPayload { Timestamp = DateTime.UtcNow.ToString("o") } };

    /// <summary>
    /// 创建心跳响应
    /// </summary>
    public static ControlMessage CreateHeartbeatAck(string timestamp) =>
        new() { Type = MessageType.HeartbeatAck, Payload = new HeartbeatAckPayload { Timestamp = timestamp } };

    /// <summary>
    /// 序列化为 JSON 字符串
    /// </summary>
    public string ToJson()
    {
        // A fresh options instance is built on every call. Keep the camel-case naming and
        // camel-case enum text in step with FromJson, or messages written here will no longer read
        // back there.
        var options = new JsonSerializerOptions
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
            Converters = { new JsonStringEnumConverter(JsonNamingPolicy.CamelCase) }
        };
        // Serializing "this" as the declared type means Payload, typed object, is written using
        // its runtime type (ErrorPayload, StatusPayload, RecognitionResultDto and so on). Null
        // members are left out of the output, so optional fields such as Phase or CanRecord simply
        // disappear when unset.
        return JsonSerializer.Serialize(this, options);
    }

    /// <summary>
    /// 从 JSON 字符串反序列化
    /// </summary>
    public static ControlMessage? FromJson(string json)
    {
        // Property names are matched case-insensitively, so PascalCase input from a client is
        // accepted as well. Null-ignore is left out here because it only affects writing.
        var options = new JsonSerializerOptions
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            PropertyNameCaseInsensitive = true,
            Converters = { new JsonStringEnumConverter(JsonNamingPolicy.CamelCase) }
        };
        // Payload is declared as object, so it comes back as a JsonElement rather than a typed
        // payload; callers have to deserialize it again into the type that matches Type. A JSON
        // literal null yields null, while malformed JSON or an unknown enum text throws
        // JsonException.
        return JsonSerializer.Deserialize<ControlMessage>(json, options);
    }
}

/// <summary>
/// 错误消息载荷
/// </summary>
public class ErrorPayload
{
    /// <summary>
    /// 错误描述
    /// </summary>
    public string ErrorMessage { get; set; } = string.Empty;

    /// <summary>
    /// 错误码
    /// </summary>
    public string ErrorCode { get; set; } = string.Empty;

    /// <summary>
    /// 错误发生阶段（streaming / finish / session_expired / network_lost 等）
    /// </summary>
    public string? Phase { get; set; }

    /// <summary>
    /// 关联的 SessionId
    /// </summary>
    public string? SessionId { get; set; }

    /// <summary>
    /// 关联的 CorrelationId
    /// </summary>
    public string? CorrelationId { get; set; }

    /// <summary>
    /// 关闭原因（error / done / user_stop 等）
    /// </summary>
    public string? CloseReason { get; set; }

    /// <summary>
    /// 会话关闭汇总
    /// </summary>
    public SessionCloseSummaryPayload? Summary { get; set; }
}

/// <summary>
/// 状态消息载荷
/// </summary>
public class StatusPayload
{
    /// <summary>
    /// 状态描述
    /// </summary>
    public string Status { get; set; } = string.Empty;

    /// <summary>
    /// SessionId
    /// </summary>
    public string SessionId { get; set; } = string.Empty;

    /// <summary>
    /// 当前阶段（connecting / ready / streaming / finishing / completed / error / buffer_only 等）
    /// </summary>
    public string? Phase { get; set; }

    /// <summary>
    /// 客户端是否可以开始录音
    /// </summary>
    public bool? CanRecord { get; set; }

    /// <summary>
    /// Ready 超时时间（毫秒）
    /// </summary>
    public int? ReadyTimeoutMs { get; set; }

    /// <summary>
    /// CorrelationId（用于跨组件日志关联）
    /// </summary>
    public string? CorrelationId { get; set; }

    /// <summary>
    /// 关闭原因（error / done / user_stop / network_lost / session_timeout 等）
    /// </summary>
    public string? CloseReason { get; set; }

    /// <summary>
    /// 会话关闭汇总
    /// </summary>
    public SessionCloseSummaryPayload? Summary { get; set; }
}

/// <summary>
/// 控制指令请求
/// </summary>
public class SessionControlRequest
{
    /// <summary>
    /// 控制指令
    /// </summary>
    public ControlCommand Command { get; set; }

    /// <summary>
    /// 音频链路遥测（仅当 Command 为 SyncTelemetry 时有效）
    /// </summary>
    [JsonPropertyName("telemetry")]
    public AudioTelemetryPayload? Telemetry { get; set; }
}

/// <summary>
/// 识别结果 DTO
/// </summary>
public class RecognitionResultDto
{
    /// <summary>
    /// 识别文本
    /// </summary>
    public string Text { get; set; } = string.Empty;

    /// <summary>
    /// 置信度
    /// </summary>
    public float Confidence { get; set; }

    /// <summary>
    /// 时长（毫秒）
    /// </summary>
    public int Duration { get; set; }

    /// <summary>
    /// 是否为最终结果
    /// </summary>
    public bool IsFinal { get; set; }

    /// <summary>
    /// 词句详情
    /// </summary>
    public List<UtteranceDto> Utterances { get; set; }
}

/// <summary>
/// 词句 DTO
/// </summary>
public class UtteranceDto
{
    /// <summary>
    /// 文本
    /// </summary>
    public string Text { get; set; } = string.Empty;

    /// <summary>
    /// 开始时间（毫秒）
    /// </summary>
    public int StartTime { get; set; }

    /// <summary>
    /// 结束时间（毫秒）
    /// </summary>
    public int EndTime { get; set; }

    /// <summary>
    /// 是否已确定
    /// </summary>
    public bool Definite { get; set; }

    /// <summary>
    /// 词列表
    /// </summary>
    public List<WordDto> Words { get; set; }
}

/// <summary>
/// 词 DTO
/// </summary>
public class WordDto
{
    /// <summary>
    /// 文本
    /// </summary>
    public string Text { get; set; } = string.Empty;

    /// <summary>
    /// 开始时间（毫秒）
    /// </summary>
    public int StartTime { get; set; }

    /// <summary>
    /// 结束时间（毫秒）
    /// </summary>
    public int EndTime { get; set; }
}

/// <summary>
/// 心跳消息载荷
/// </summary>
public class HeartbeatPayload
{
    /// <summary>
    /// 客户端时间戳
    /// </summary>
    public string Timestamp { get; set; } = string.Empty;
}

/// <summary>
/// 心跳响应载荷
/// </summary>
public class HeartbeatAckPayload
{
    /// <summary>
    /// 服务端时间戳
    /// </summary>
    public string Timestamp { get; set; } = string.Empty;
}

/// <summary>
/// 音频链路遥测载荷（客户端→服务端周期性上报）
/// </summary>
public class AudioTelemetryPayload
{
    /// <summary>
    /// 递增序列号
    /// </summary>
    public long Sequence { get; set; }

    /// <summary>
    /// 累计发送 chunk 数
    /// </summary>
    public int ChunkCount { get; set; }

    /// <summary>
    /// 累计字节数
    /// </summary>
    public long ByteCount { get; set; }

    /// <summary>
    /// 累计 flush 次数
    /// </summary>
    public int FlushCount { get; set; }

    /// <summary>
    /// 最近一次 chunk 发送时间（UTC ISO 8601）
    /// </summary>
    public string? LastChunkSentAt { get; set; }

    /// <summary>
    /// 是否为最终快照（stop 前的完整统计）
    /// </summary>
    public bool FinalSnapshot { get; set; }

    /// <summary>
    /// 关闭原因
    /// </summary>
    public string? CloseReason { get; set; }
}

/// <summary>
/// Session summary carried in both error and status messages. Client counters come from two
/// sources, the binary frames actually received and the client's own telemetry report, and upstream
/// counters show what was forwarded on. These let the two views be compared.
/// </summary>
public class SessionCloseSummaryPayload
{
    public string SessionId { get; set; } = string.Empty;
    public string CorrelationId { get; set; } = string.Empty;
    public string? Phase { get; set; }
    public string? CloseReason { get; set; }
    public string? Classification { get; set; }
    public string? ErrorCode { get; set; }
    public bool HasFinalResult { get; set; }
    /// <summary>
    /// Summary flags are plain bools, so their false values are still written; the writer only
    /// drops nulls.
    /// </summary>
    public bool TelemetryMissing { get; set; }
    public bool CounterMismatch { get; set; }
    /// <summary>
    /// Stays "unknown" until something sets it; an unset summary still serializes this text.
    /// </summary>
    public string TransportConsistency { get; set; } = "unknown";

    /// <summary>
    /// Counted from binary audio frames that reached the server.
    /// </summary>
    public int ClientBinaryChunks { get; set; }
    public long ClientBinaryBytes { get; set; }
    /// <summary>
    /// Taken from the client's own AudioTelemetryPayload (ChunkCount, ByteCount, Sequence,
    /// FlushCount), which the server does not count itself.
    /// </summary>
    public int ClientTelemetryChunks { get; set; }
    public long ClientTelemetryBytes { get; set; }
    public long ClientTelemetrySequence { get; set; }
    public int ClientFlushCount { get; set; }

    /// <summary>
    /// Audio the server forwarded to the recognition service, for comparison with what the client
    /// sent.
    /// </summary>
    public int UpstreamForwardChunks { get; set; }
    public long UpstreamForwardBytes { get; set; }

    /// <summary>
    /// These are kept as strings, unlike ControlMessage.Timestamp, and are written as they stand
    /// without any parsing.
    /// </summary>
    public string? LastClientAudioAt { get; set; }
    public string? LastTelemetryAt { get; set; }
    public string? ClientLastChunkSentAt { get; set; }
    public string? LastUpstreamWriteAt { get; set; }
}

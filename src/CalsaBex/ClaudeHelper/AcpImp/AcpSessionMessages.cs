/*
 * Declares the JSON shapes for the client-to-agent half of an ACP session: the initialize
 * handshake, authentication, creating or loading a session, prompting, cancelling, and switching
 * mode or model. Responses keep "_meta" and agent capabilities as raw JsonElement values. The
 * session's model and mode lists travel in two record structs whose default value has null
 * members.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace CalsaBex.ClaudeHelper.AcpImp;

public record Implementation
{
    [JsonPropertyName("name")]
    public string Name { get; init; } = string.Empty;

    [JsonPropertyName("version")]
    public string? Version { get; init; }
}

public record FileSystemCapability
{
    [JsonPropertyName("readTextFile")]
    public bool ReadTextFile { get; init; }

    [JsonPropertyName("writeTextFile")]
    public bool WriteTextFile { get; init; }
}

/// <summary>
/// With no initializers, Fs stays null and Terminal false, so a default instance advertises no file
/// or terminal support.
/// </summary>
public record ClientCapabilities
{
    [JsonPropertyName("fs")]
    public FileSystemCapability? Fs { get; init; }

    [JsonPropertyName("terminal")]
    public bool Terminal { get; init; }
}

public record AuthMethod
{
    [JsonPropertyName("id")]
    public string Id { get; init; } = string.Empty;

    [JsonPropertyName("name")]
    public string? Name { get; init; }

    [JsonPropertyName("description")]
    public string? Description { get; init; }
}

public record InitializeRequest
{
    [JsonPropertyName("protocolVersion")]
    public int ProtocolVersion { get; init; }

    /// <summary>
    /// Left out of the JSON entirely when null, rather than written as null.
    /// </summary>
    [JsonPropertyName("clientInfo")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public Implementation? ClientInfo { get; init; }

    /// <summary>
    /// Defaults to a fresh instance, so the field is always written even when the caller sets no
    /// capability.
    /// </summary>
    [JsonPropertyName("clientCapabilities")]
    public ClientCapabilities ClientCapabilities { get; init; } = new();
}

public record InitializeResponse
{
    [JsonPropertyName("_meta")]
    public JsonElement? Meta { get; init; }

    [JsonPropertyName("protocolVersion")]
    public int ProtocolVersion { get; init; }

    /// <summary>
    /// Kept as raw JSON, so any capability the agent reports survives without a matching record
    /// here.
    /// </summary>
    [JsonPropertyName("agentCapabilities")]
    public JsonElement? AgentCapabilities { get; init; }

    [JsonPropertyName("agentInfo")]
    public Implementation? AgentInfo { get; init; }

    [JsonPropertyName("authMethods")]
    public AuthMethod[]? AuthMethods { get; init; }

    /// <summary>
    /// Nullable, so a reply that omits the flag can be told apart from one that says false.
    /// </summary>
    [JsonPropertyName("isAuthenticated")]
    public bool? IsAuthenticated { get; init; }
}

public record AuthenticateRequest
{
    [JsonPropertyName("methodId")]
    public required string MethodId { get; init; }

    /// <summary>
    /// Omitted from the JSON when null, like ClientInfo on the initialize request.
    /// </summary>
    [JsonPropertyName("methodInfo")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public IReadOnlyDictionary<string, string>? MethodInfo { get; init; }
}

public record AuthenticateResponse
{
    [JsonPropertyName("_meta")]
    public JsonElement? Meta { get; init; }
}

public record ModelInfo
{
    [JsonPropertyName("modelId")]
    public string ModelId { get; init; } = string.Empty;

    [JsonPropertyName("name")]
    public string? Name { get; init; }

    [JsonPropertyName("description")]
    public string? Description { get; init; }
}

public record SessionMode
{
    [JsonPropertyName("id")]
    public string Id { get; init; } = string.Empty;

    [JsonPropertyName("name")]
    public string? Name { get; init; }

    [JsonPropertyName("description")]
    public string? Description { get; init; }
}

/// <summary>
/// The models an agent offers for a session and the one in use.
/// </summary>
public record struct SessionModelState
{
    /// <summary>
    /// As a record struct without initializers, default(SessionModelState) has a null
    /// CurrentModelId and a null AvailableModels array; the same holds for SessionModeState.
    /// </summary>
    [JsonPropertyName("currentModelId")]
    public string CurrentModelId { get; init; }

    [JsonPropertyName("availableModels")]
    public ModelInfo[] AvailableModels { get; init; }
}

/// <summary>
/// The modes an agent offers for a session and the one in use.
/// </summary>
public record struct SessionModeState
{
    [JsonPropertyName("currentModeId")]
    public string CurrentModeId { get; init; }

    [JsonPropertyName("availableModes")]
    public SessionMode[] AvailableModes { get; init; }
}

public record NewSessionRequest
{
    [JsonPropertyName("cwd")]
    public string? Cwd { get; init; }

    /// <summary>
    /// An empty array by default, so "mcpServers": [] is written even when no server is given.
    /// </summary>
    [JsonPropertyName("mcpServers")]
    public object[] McpServers { get; init; } = [];

    [JsonPropertyName("settings")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public IReadOnlyDictionary<string, object?>? Settings { get; init; }
}

public record NewSessionResponse
{
    [JsonPropertyName("_meta")]
    public JsonElement? Meta { get; init; }

    [JsonPropertyName("sessionId")]
    public required string SessionId { get; init; }

    /// <summary>
    /// These are non-nullable structs, so a reply that omits "models" or "modes" still yields a
    /// value: the default one, with null members. Check AvailableModels and AvailableModes for null
    /// before using them.
    /// </summary>
    [JsonPropertyName("models")]
    public SessionModelState Models { get; init; }

    [JsonPropertyName("modes")]
    public SessionModeState Modes { get; init; }
}

public record LoadSessionRequest
{
    [JsonPropertyName("sessionId")]
    public required string SessionId { get; init; }

    [JsonPropertyName("cwd")]
    public string? Cwd { get; init; }

    [JsonPropertyName("mcpServers")]
    public object[] McpServers { get; init; } = [];
}

public record LoadSessionResponse
{
    [JsonPropertyName("_meta")]
    public JsonElement? Meta { get; init; }

    /// <summary>
    /// Nullable here, unlike on NewSessionResponse, so an absent list reads as null rather than as
    /// a default struct.
    /// </summary>
    [JsonPropertyName("models")]
    public SessionModelState? Models { get; init; }

    [JsonPropertyName("modes")]
    public SessionModeState? Modes { get; init; }
}

public record PromptRequest
{
    [JsonPropertyName("sessionId")]
    public required string SessionId { get; init; }

    [JsonPropertyName("prompt")]
    public ContentBlock[] Prompt { get; init; } = [];
}

public record PromptResponse
{
    [JsonPropertyName("_meta")]
    public JsonElement? Meta { get; init; }

    /// <summary>
    /// A reply without "stopReason" leaves the default, EndTurn, because that member has value 0.
    /// </summary>
    [JsonPropertyName("stopReason")]
    public StopReason StopReason { get; init; }

    /// <summary>
    /// Final text some agents return beside the streamed chunks.
    /// </summary>
    [JsonPropertyName("outputText")]
    public string? OutputText { get; init; }

    /// <summary>
    /// Null when absent, whereas Content below falls back to an empty array when the agent sends no
    /// blocks.
    /// </summary>
    [JsonPropertyName("text")]
    public string? Text { get; init; }

    [JsonPropertyName("content")]
    public ContentBlock[] Content { get; init; } = [];
}

/// <summary>
/// Carries only a session id, and no response record pairs with it.
/// </summary>
public record CancelNotification
{
    [JsonPropertyName("sessionId")]
    public required string SessionId { get; init; }
}

public record SetSessionModeRequest
{
    [JsonPropertyName("sessionId")]
    public required string SessionId { get; init; }

    [JsonPropertyName("modeId")]
    public required string ModeId { get; init; }
}

public record SetSessionModeResponse
{
    [JsonPropertyName("_meta")]
    public JsonElement? Meta { get; init; }
}

public record SetSessionModelRequest
{
    [JsonPropertyName("sessionId")]
    public required string SessionId { get; init; }

    [JsonPropertyName("modelId")]
    public required string ModelId { get; init; }
}

public record SetSessionModelResponse
{
    [JsonPropertyName("_meta")]
    public JsonElement? Meta { get; init; }
}

public record CommentRequest
{
    [JsonPropertyName("comment")]
    public string Comment { get; init; } = string.Empty;
}

using TallaTia.Libs.Core.AgentWork;
using System.Diagnostics.CodeAnalysis;
namespace CalsaBex.ClaudeHelper.AI.Models;
/// <summary>
/// Represents a chunk of a streaming AI response.
/// Used to deliver incremental content during streaming responses.
/// </summary>
[ExcludeFromCodeCoverage]
public record AIStreamingChunk
{
    /// <summary>
    /// The text content of this chunk.
    /// </summary>
    public required string Content { get; init; }

    /// <summary>
    /// Gets the chunk type.
    /// </summary>
    public StreamingChunkType Type { get; init; }

    /// <summary>
    /// Whether this is the final chunk of the response.
    /// </summary>
    public bool IsComplete { get; init; }

    /// <summary>
    /// Token usage information for this chunk or the complete response.
    /// Only present when <see cref="IsComplete"/> is true.
    /// </summary>
    public TokenUsage? Usage { get; init; }

    /// <summary>
    /// Gets the serialized tool-call delta for this chunk.
    /// Present only when <see cref="Type"/> is <see cref="StreamingChunkType.ToolCallDelta"/>.
    /// </summary>
    public AIToolCallDelta? ToolCallDelta { get; init; }

    /// <summary>
    /// Gets the thinking content for this chunk.
    /// Represents internal reasoning from providers that support thinking content.
    /// Present only when <see cref="Type"/> is <see cref="StreamingChunkType.ThinkingDelta"/>.
    /// </summary>
    public string? ThinkingContent { get; init; }

    /// <summary>
    /// Gets the stable reasoning identifier for this chunk.
    /// Copilot raw reasoning deltas currently leave this null.
    /// </summary>
    public string? ReasoningId { get; init; }

    /// <summary>
    /// Gets the parent tool-use identifier for runtime-emitted chunks.
    /// Present on raw Copilot reasoning deltas tied to a task invocation and on subagent activity chunks.
    /// </summary>
    public string? ParentToolUseId { get; init; }

    /// <summary>
    /// Gets a value indicating whether Copilot raw source tracking was enabled for the request.
    /// Present only when <see cref="Type"/> is <see cref="StreamingChunkType.ThinkingDelta"/>.
    /// </summary>
    public bool CopilotSourceTracked { get; init; }

    /// <summary>
    /// Gets the aggregate Copilot response payload size in bytes.
    /// Present only when <see cref="Type"/> is <see cref="StreamingChunkType.Completion"/>.
    /// </summary>
    public double? TotalResponseSizeBytes { get; init; }

    /// <summary>
    /// The error message if an error occurred during streaming.
    /// </summary>
    public string? ErrorMessage { get; init; }

    /// <summary>
    /// Gets provider-facing retry status for retry-start, recovered, and exhausted events.
    /// </summary>
    public AIRetryStatus? RetryStatus { get; init; }

    /// <summary>
    /// Gets the pending user question for <see cref="StreamingChunkType.UserQuestion"/> chunks.
    /// </summary>
    public AIUserQuestionRequest? UserQuestion { get; init; }

    /// <summary>
    /// Gets the per-agent work snapshot for <see cref="StreamingChunkType.AgentWork"/> chunks.
    /// Closed channel-only progress; not a replay payload.
    /// </summary>
    public AgentWorkSnapshot? AgentWorkSnapshot { get; init; }

    /// <summary>
    /// Gets the steer request identifier, when this chunk changes a user steer lifecycle.
    /// </summary>
    public string? SteerId { get; init; }

    /// <summary>
    /// Gets the terminal steer outcome, when <see cref="Type"/> is <see cref="StreamingChunkType.SteerOutcome"/>.
    /// </summary>
    public AISteerOutcome? SteerOutcome { get; init; }

    /// <summary>
    /// Gets the fresh provider-native continuation session identifier for this stream.
    /// Populated by provider success or failure chunks once the provider emits a session event.
    /// </summary>
    public string? ProviderSessionId { get; init; }

    /// <summary>
    /// Gets the provider-native session identifier requested by the caller for this stream when available.
    /// This is distinct from provider-emitted session updates.
    /// </summary>
    public string? RequestedProviderSessionId { get; init; }

    /// <summary>
    /// Gets the diagnostic session binding key used for observability.
    /// </summary>
    public string? SessionBindingKey { get; init; }

    /// <summary>
    /// Gets the runtime fingerprint used for observability and local continuation validation.
    /// </summary>
    public string? RuntimeFingerprint { get; init; }

    /// <summary>
    /// Gets the runtime-pool fingerprint used for observability and local continuation validation.
    /// </summary>
    public string? PoolFingerprint { get; init; }

    /// <summary>
    /// Gets the resume execution mode reported by the runtime.
    /// </summary>
    public string? ResumeMode { get; init; }

    /// <summary>
    /// Gets the response segment identifier for provider assistant-message boundaries.
    /// Populated on text and thinking deltas after tool execution starts a new assistant segment.
    /// </summary>
    public string? ResponseSegmentId { get; init; }

    /// <summary>
    /// Gets a value indicating whether this chunk starts a new provider response segment.
    /// </summary>
    public bool StartsResponseSegment { get; init; }

    /// <summary>
    /// Gets the UTC timestamp for when this chunk event was established at the producer side.
    /// </summary>
    public DateTime EventTimestampUtc { get; init; } = DateTime.UtcNow;
}

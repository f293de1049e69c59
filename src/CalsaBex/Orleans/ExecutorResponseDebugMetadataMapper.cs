/*
 * Copies debug and correlation metadata from a streaming chunk onto an executor response and
 * returns the same instance. Apply overwrites each copied field with the chunk's value, keeps a
 * timestamp the response already has, and then calls ApplyToolIdentity, which fills the tool
 * fields only when the chunk carries a tool-call delta.
 */
using CalsaBex.ClaudeHelper.AI.Models;

namespace CalsaBex.Orleans;

/// <summary>
/// Copies provider stream debug metadata onto Orleans executor responses.
/// </summary>
internal static class ExecutorResponseDebugMetadataMapper
{
    public static T Apply<T>(T response, AIStreamingChunk chunk) where T : ExecutorResponse
    {
        ArgumentNullException.ThrowIfNull(response);
        ArgumentNullException.ThrowIfNull(chunk);

        response.ProviderSessionId = chunk.ProviderSessionId;
        response.RequestedProviderSessionId = chunk.RequestedProviderSessionId;
        response.SessionBindingKey = chunk.SessionBindingKey;
        response.RuntimeFingerprint = chunk.RuntimeFingerprint;
        response.PoolFingerprint = chunk.PoolFingerprint;
        response.ResumeMode = chunk.ResumeMode;
        response.ResponseSegmentId = chunk.ResponseSegmentId;
        response.StartsResponseSegment = chunk.StartsResponseSegment;
        response.ReasoningId = chunk.ReasoningId;
        response.ParentToolUseId = chunk.ParentToolUseId;
        response.CopilotSourceTracked = chunk.CopilotSourceTracked;
        response.TotalResponseSizeBytes = chunk.TotalResponseSizeBytes;

        // Only an unset (default) timestamp is replaced, so a timestamp assigned before this call
        // wins over the chunk's.
        if (response.EventTimestampUtc == default)
        {
            response.EventTimestampUtc = chunk.EventTimestampUtc;
        }

        ApplyToolIdentity(response, chunk);
        return response;
    }

    public static void ApplyToolIdentity(ExecutorResponse response, AIStreamingChunk chunk)
    {
        ArgumentNullException.ThrowIfNull(response);
        ArgumentNullException.ThrowIfNull(chunk);

        var toolCallDelta = chunk.ToolCallDelta;
        // Without a tool-call delta the tool fields keep whatever values they already had; they
        // are not cleared.
        if (toolCallDelta == null)
        {
            return;
        }

        response.ToolKind = toolCallDelta.Kind;
        response.ToolServer = toolCallDelta.Server;
        response.ToolRawName = toolCallDelta.RawName;
        // The result payload's structured flag is preferred, then the error payload's; with
        // neither it is null.
        response.ToolResultStructured = toolCallDelta.ResultPayload?.Structured ?? toolCallDelta.ErrorPayload?.Structured;
    }
}

/*
 * Defines the Orleans message an executor emits for each event in a run, plus the nested types it
 * carries. One ExecutorResponse can hold content, tool call details and lifecycle, token counts,
 * error data, provider session and fingerprint fields, and response segment markers. It can also
 * carry retry state, an agent work snapshot, a question put to the user and a steer outcome. Most
 * of these are nullable, so a receiver must expect any optional part to be absent. Each class is
 * identified on the wire by its alias and each member by its Id number.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace CalsaBex.Orleans;

[Alias("PCode.Orleans.Dto.ExecutorResponse")]
[GenerateSerializer]
public class ExecutorResponse
{
    [Id(0)] public ExecutorResponseType Type { get; set; }

    /// <summary>
    /// Unlike the summary strings below, Content has no initializer, so it is null on a new
    /// instance until assigned.
    /// </summary>
    [Id(1)] public string Content { get; set; }

    [Id(2)] public string? ToolCallId { get; set; }

    [Id(3)] public string? ToolName { get; set; }

    [Id(4)] public string? ToolArguments { get; set; }

    [Id(5)] public int PromptTokens { get; set; }

    [Id(6)] public int CompletionTokens { get; set; }

    [Id(7)] public string? ErrorMessage { get; set; }

    [Id(8)] public int DurationMs { get; set; }

    [Id(9)] public ExecutorToolLifecycleStatus LifecycleStatus { get; set; }

    /// <summary>
    /// ArgumentSummary, ResultSummary and ErrorSummary default to empty strings rather than null.
    /// </summary>
    [Id(10)] public string ArgumentSummary { get; set; } = string.Empty;

    [Id(11)] public string ResultSummary { get; set; } = string.Empty;

    [Id(12)] public string ErrorSummary { get; set; } = string.Empty;

    /// <summary>
    /// ResultPayload and ErrorPayload stay null when no payload is attached. A payload that is
    /// present carries its content, a preview and truncation data.
    /// </summary>
    [Id(13)] public ExecutorToolPayload? ResultPayload { get; set; }

    [Id(14)] public ExecutorToolPayload? ErrorPayload { get; set; }

    // IMPORTANT: Never reorder these IDs. New fields must always use the next monotonic ID
    // to preserve Orleans serialization compatibility.
    [Id(15)] public DateTime EventTimestampUtc { get; set; } = DateTime.UtcNow;

    [Id(16)] public int CachedPromptTokens { get; set; }

    [Id(17)] public string? ProviderSessionId { get; set; }

    [Id(18)] public string? RequestedProviderSessionId { get; set; }

    [Id(19)] public string? SessionBindingKey { get; set; }

    [Id(20)] public string? RuntimeFingerprint { get; set; }

    [Id(21)] public string? PoolFingerprint { get; set; }

    [Id(22)] public string? ResumeMode { get; set; }

    [Id(23)] public string? ResponseSegmentId { get; set; }

    [Id(24)] public bool StartsResponseSegment { get; set; }

    /// <summary>
    /// Null when the event carries no retry information.
    /// </summary>
    [Id(25)] public ExecutorRetryStatus? RetryStatus { get; set; }

    [Id(26)] public string? ReasoningId { get; set; }

    [Id(27)] public double? TotalResponseSizeBytes { get; set; }

    [Id(28)] public ExecutorAgentWorkSnapshot? AgentWorkSnapshot { get; set; }

    [Id(29)] public ExecutorUserQuestion? UserQuestion { get; set; }

    [Id(30)] public string? ToolKind { get; set; }

    [Id(31)] public string? ToolServer { get; set; }

    [Id(32)] public string? ToolRawName { get; set; }

    [Id(33)] public string? ToolResultStructured { get; set; }

    [Id(34)] public ExecutorSteerOutcome? Steer { get; set; }

    [Id(35)] public string? ParentToolUseId { get; set; }

    [Id(36)] public bool CopilotSourceTracked { get; set; }
}

/// <summary>
/// The alias names the wire type CodexToolPayload although the class is ExecutorToolPayload.
/// Orleans matches on the alias, so changing it would stop this type matching data or peers that
/// use the current one.
/// </summary>
[Alias("PCode.Orleans.Dto.CodexToolPayload")]
[GenerateSerializer]
public class ExecutorToolPayload
{
    [Id(0)] public string Content { get; set; } = string.Empty;

    [Id(1)] public string Preview { get; set; } = string.Empty;

    [Id(2)] public bool IsTruncated { get; set; }

    [Id(3)] public int OriginalLength { get; set; }
}

[Alias("PCode.Orleans.Dto.ExecutorRetryStatus")]
[GenerateSerializer]
public class ExecutorRetryStatus
{
    [Id(0)] public ExecutorRetryState State { get; set; }

    [Id(1)] public string Summary { get; set; } = string.Empty;

    [Id(2)] public int Attempt { get; set; }

    [Id(3)] public int MaxAttempts { get; set; }

    /// <summary>
    /// Null when no delay applies. Attempt and MaxAttempts, by contrast, are plain ints that
    /// default to 0.
    /// </summary>
    [Id(4)] public int? DelayMilliseconds { get; set; }

    [Id(5)] public string? Reason { get; set; }

    [Id(6)] public string? Diagnostic { get; set; }
}

[Alias("PCode.Orleans.Dto.ExecutorSteerOutcome")]
[GenerateSerializer]
public sealed class ExecutorSteerOutcome
{
    [Id(0)] public string SteerId { get; set; } = string.Empty;
    [Id(1)] public SteerOutcome Outcome { get; set; }
}

[Alias("PCode.Orleans.Dto.ExecutorUserQuestion")]
[GenerateSerializer]
public sealed class ExecutorUserQuestion
{
    /// <summary>
    /// State is a free-form string rather than an enum, so this type does not enforce its allowed
    /// values.
    /// </summary>
    [Id(0)] public string QuestionId { get; set; } = string.Empty;
    [Id(1)] public string State { get; set; } = string.Empty;
    [Id(2)] public List<ExecutorUserQuestionItem> Questions { get; set; } = [];
    [Id(3)] public string? ToolInputJson { get; set; }
}

[Alias("PCode.Orleans.Dto.ExecutorUserQuestionItem")]
[GenerateSerializer]
public sealed class ExecutorUserQuestionItem
{
    [Id(0)] public string Question { get; set; } = string.Empty;
    [Id(1)] public string Header { get; set; } = string.Empty;
    [Id(2)] public bool MultiSelect { get; set; }
    [Id(3)] public List<ExecutorUserQuestionOption> Options { get; set; } = [];
    /// <summary>
    /// A newly constructed item accepts custom answers unless this is set to false.
    /// </summary>
    [Id(4)] public bool AllowCustomAnswer { get; set; } = true;
    [Id(5)] public bool IsSecret { get; set; }
}

[Alias("PCode.Orleans.Dto.ExecutorUserQuestionOption")]
[GenerateSerializer]
public sealed class ExecutorUserQuestionOption
{
    [Id(0)] public string Label { get; set; } = string.Empty;
    [Id(1)] public string Description { get; set; } = string.Empty;
}

[Alias("PCode.Orleans.Dto.ExecutorUserQuestionAnswer")]
[GenerateSerializer]
public sealed class ExecutorUserQuestionAnswer
{
    [Id(0)] public string Question { get; set; } = string.Empty;
    /// <summary>
    /// Values starts as an empty list, so an answer with no choices has zero entries rather than
    /// null.
    /// </summary>
    [Id(1)] public List<string> Values { get; set; } = [];
    [Id(2)] public bool Rejected { get; set; }
}

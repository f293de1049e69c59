/*
 * Orleans-serializable records for answering session questions: a single answer result, a batch
 * item pairing a message and question with answers, a per-item result echoing that pair with
 * outcome fields, and a batch result with status, item results, an optional invalid index and a
 * reason.
 */
using System;
using System.Collections.Generic;
using Orleans;

namespace CalsaBex.Orleans;

[GenerateSerializer]
[Alias("CalsaBex.Orleans.SessionQuestionAnswerResult")]
public sealed record SessionQuestionAnswerResult
{
    /// <summary>
    /// Outcome is a free-form string defaulting to empty, so its allowed values come from callers,
    /// not the type.
    /// </summary>
    [Id(0)]
    public string Outcome { get; init; } = string.Empty;

    [Id(1)]
    public string? State { get; init; }

    [Id(2)]
    public string? Reason { get; init; }
}

[GenerateSerializer]
[Alias("CalsaBex.Orleans.SessionQuestionAnswerItem")]
public sealed record SessionQuestionAnswerItem
{
    [Id(0)]
    public Guid MessageId { get; init; }

    [Id(1)]
    public string QuestionId { get; init; } = string.Empty;

    /// <summary>
    /// An item built without Answers gets an empty list rather than null.
    /// </summary>
    [Id(2)]
    public List<ExecutorUserQuestionAnswer> Answers { get; init; } = [];
}

[GenerateSerializer]
[Alias("CalsaBex.Orleans.SessionQuestionAnswerItemResult")]
public sealed record SessionQuestionAnswerItemResult
{
    [Id(0)]
    public Guid MessageId { get; init; }

    [Id(1)]
    public string QuestionId { get; init; } = string.Empty;

    [Id(2)]
    public string Outcome { get; init; } = string.Empty;

    [Id(3)]
    public string? State { get; init; }

    [Id(4)]
    public string? Reason { get; init; }
}

[GenerateSerializer]
[Alias("CalsaBex.Orleans.SessionQuestionsAnswerResult")]
public sealed record SessionQuestionsAnswerResult
{
    [Id(0)]
    public string Status { get; init; } = string.Empty;

    [Id(1)]
    public List<SessionQuestionAnswerItemResult> Items { get; init; } = [];

    [Id(2)]
    public int? InvalidItemIndex { get; init; }

    [Id(3)]
    public string? Reason { get; init; }
}

/*
 * Immutable records carry a batch of user questions, with options and flags for multi-select,
 * custom and secret answers, and the answers that come back.
 */
using System.Collections.Generic;

namespace CalsaBex.ClaudeHelper.AI.Models;

public sealed record AIUserQuestionOption(
    string Label,
    string Description);

public sealed record AIUserQuestion(
    string Question,
    string Header,
    bool MultiSelect,
    IReadOnlyList<AIUserQuestionOption> Options,
    bool AllowCustomAnswer = true,
    bool IsSecret = false);

public sealed record AIUserQuestionRequest(
    string QuestionId,
    IReadOnlyList<AIUserQuestion> Questions);

/// <summary>
/// Each key maps to a list of strings, so single-choice and multi-select answers share one shape.
/// </summary>
public sealed record AIUserQuestionResponse(
    IReadOnlyDictionary<string, IReadOnlyList<string>> Answers,
    bool Rejected = false);

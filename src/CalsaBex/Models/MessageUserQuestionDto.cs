/*
 * Describes a batch of structured questions as nested serializable types: the batch holds question
 * items, each item holds its options, and the batch also carries its answers and the limits on
 * them. Every type carries both Orleans ids and MessagePack string keys, and each Alias fixes the
 * Orleans type name, so changing an id, key or alias changes the wire format.
 */
using MessagePack;
using Orleans;
using KeyAttribute = MessagePack.KeyAttribute;

namespace CalsaBex.Models;

/// <summary>
/// A batch of structured questions the executor asked the user, with its state ("pending",
/// "answered"), the answers once given and the limits the answers must keep.
/// </summary>
[GenerateSerializer]
[Alias("PCode.Models.MessageUserQuestionDto")]
[MessagePackObject]
public class MessageUserQuestionDto
{
    [Id(0)] [Key("questionId")] public string QuestionId { get; set; } = string.Empty;
    [Id(1)] [Key("runId")] public string? RunId { get; set; }
    /// <summary>
    /// State is a plain string, and a new batch starts as "pending".
    /// </summary>
    [Id(2)] [Key("state")] public string State { get; set; } = "pending";
    [Id(3)] [Key("questions")] public List<MessageUserQuestionItemDto> Questions { get; set; } = new();
    /// <summary>
    /// Nullable, and on the wire a null list stays distinct from an empty one.
    /// </summary>
    [Id(4)] [Key("answers")] public List<MessageUserQuestionAnswerDto>? Answers { get; set; }
    [Id(5)] [Key("answeredAt")] public DateTime? AnsweredAt { get; set; }
    /// <summary>
    /// Built with its defaults, so a newly constructed batch always carries limits.
    /// </summary>
    [Id(6)] [Key("limits")] public MessageUserQuestionLimitsDto Limits { get; set; } = new();
}

[GenerateSerializer]
[Alias("PCode.Models.MessageUserQuestionItemDto")]
[MessagePackObject]
public sealed class MessageUserQuestionItemDto
{
    [Id(0)] [Key("question")] public string Question { get; set; } = string.Empty;
    [Id(1)] [Key("header")] public string? Header { get; set; }
    [Id(2)] [Key("multiSelect")] public bool MultiSelect { get; set; }
    [Id(3)] [Key("options")] public List<MessageUserQuestionOptionDto> Options { get; set; } = new();
    [Id(4)] [Key("allowCustomAnswer")] public bool AllowCustomAnswer { get; set; }
    [Id(5)] [Key("isSecret")] public bool IsSecret { get; set; }
}

[GenerateSerializer]
[Alias("PCode.Models.MessageUserQuestionOptionDto")]
[MessagePackObject]
public sealed class MessageUserQuestionOptionDto
{
    /// <summary>
    /// Answers name the options they chose by this label, so it should stay unique within one
    /// question.
    /// </summary>
    [Id(0)] [Key("label")] public string Label { get; set; } = string.Empty;
    [Id(1)] [Key("description")] public string? Description { get; set; }
}

/// <summary>
/// Defaults to the limits in UserQuestionLimits.
/// </summary>
[GenerateSerializer]
[Alias("PCode.Models.MessageUserQuestionLimitsDto")]
[MessagePackObject]
public sealed class MessageUserQuestionLimitsDto
{
    /// <summary>
    /// Each new instance copies the shared values from UserQuestionLimits, and a sender may set
    /// other limits per batch.
    /// </summary>
    [Id(0)] [Key("maxValuesPerQuestion")] public int MaxValuesPerQuestion { get; set; } = UserQuestionLimits.MaxValuesPerQuestion;
    [Id(1)] [Key("maxAnswerLength")] public int MaxAnswerLength { get; set; } = UserQuestionLimits.MaxAnswerLength;
}

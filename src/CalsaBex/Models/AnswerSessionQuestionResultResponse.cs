/*
 * Carries the server's replies to question-answer requests as SignalR messages: one result for a
 * single question, and a batch result whose Items hold one outcome per question, each tied to a
 * message id and a question id. Both replies set their own type string in the constructor,
 * matching their entries on SignalRDtoBase, and return the caller's RequestId so the reply can be
 * matched to its request.
 */
namespace CalsaBex.Models;

[MessagePack.MessagePackObject]
public class AnswerSessionQuestionResultResponse : SignalRDtoBase
{
    [MessagePack.Key("state")]
    public string? State { get; set; }

    [MessagePack.Key("reason")]
    public string? Reason { get; set; }

    [MessagePack.Key("requestId")]
    public string RequestId { get; set; } = string.Empty;

    /// <summary>
    /// DataAnnotations Required rejects empty strings by default, so the initial empty Outcome
    /// fails validation until a value is set.
    /// </summary>
    [System.ComponentModel.DataAnnotations.Required]
    [MessagePack.Key("outcome")]
    public string Outcome { get; set; } = string.Empty;

    public AnswerSessionQuestionResultResponse()
    {
        Type = "answer.session.question.result.v1";
    }
}

[MessagePack.MessagePackObject]
public class AnswerSessionQuestionsResultResponse : SignalRDtoBase
{
    [MessagePack.Key("invalidItemIndex")]
    public int? InvalidItemIndex { get; set; }

    [MessagePack.Key("reason")]
    public string? Reason { get; set; }

    [MessagePack.Key("requestId")]
    public string RequestId { get; set; } = string.Empty;

    [System.ComponentModel.DataAnnotations.Required]
    [MessagePack.Key("status")]
    public string Status { get; set; } = string.Empty;

    /// <summary>
    /// Required only checks for null on a list, so an empty Items list still passes validation.
    /// </summary>
    [System.ComponentModel.DataAnnotations.Required]
    [MessagePack.Key("items")]
    public List<AnswerSessionQuestionItemResult> Items { get; set; } = [];

    public AnswerSessionQuestionsResultResponse()
    {
        Type = "answer.session.questions.result.v1";
    }
}

[MessagePack.MessagePackObject]
public class AnswerSessionQuestionItemResult
{
    [MessagePack.Key("messageId")]
    public Guid MessageId { get; set; }

    [MessagePack.Key("questionId")]
    public string QuestionId { get; set; } = string.Empty;

    [System.ComponentModel.DataAnnotations.Required]
    [MessagePack.Key("outcome")]
    public string Outcome { get; set; } = string.Empty;

    [MessagePack.Key("state")]
    public string? State { get; set; }

    [MessagePack.Key("reason")]
    public string? Reason { get; set; }
}

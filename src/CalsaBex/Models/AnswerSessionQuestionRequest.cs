using MessagePack;
using KeyAttribute = MessagePack.KeyAttribute;

namespace CalsaBex.Models;

/// <summary>
/// Answers one structured question from an <c>assistant.questions</c> tool_use, named by its
/// message id and question id.
/// </summary>
[MessagePackObject]
public sealed class AnswerSessionQuestionRequest : SignalRReqBase
{
    public AnswerSessionQuestionRequest()
    {
        CommandType = CommandTypes.ANSWER_SESSION_QUESTION;
    }

    [Key("sessionId")]
    public required SessionId SessionId { get; set; }

    [Key("messageId")]
    public required Guid MessageId { get; set; }

    [Key("questionId")]
    public required string QuestionId { get; set; }

    /// <summary>
    /// Null is read as no answers.
    /// </summary>
    [Key("answers")]
    public List<MessageUserQuestionAnswerDto>? Answers { get; set; }
}

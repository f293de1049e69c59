using System.ComponentModel.DataAnnotations;
using MessagePack;
using KeyAttribute = MessagePack.KeyAttribute;

namespace CalsaBex.Models;

/// <summary>
/// Answers one or more structured questions from an <c>assistant.questions</c>
/// tool_use that a remote SignalR client requested earlier (e.g. via the
/// session-picker modal). Each item targets one question by its message id +
/// question id and supplies the chosen option labels per question.
///
/// The server re-encodes the answers as a <c>tool_result</c> block and resumes
/// the turn.
/// </summary>
[MessagePackObject]
public sealed class AnswerSessionQuestionsRequest : SignalRReqBase
{
    public AnswerSessionQuestionsRequest()
    {
        // The command type string is the routing discriminator for this request; changing it
        // breaks dispatch on both ends.
        CommandType = "answer.session.questions.v1";
    }

    [Key("sessionId")]
    public required SessionId SessionId { get; set; }

    /// <summary>
    /// An empty list is the default, so a request without items deserializes to an answer for no
    /// questions.
    /// </summary>
    [Key("items")]
    public List<AnswerSessionQuestionItem> Items { get; set; } = new();
}

[MessagePackObject]
public sealed class AnswerSessionQuestionItem
{
    [Key("messageId")]
    public required Guid MessageId { get; set; }

    [Key("questionId")]
    public required string QuestionId { get; set; }

    /// <summary>
    /// Answers are option labels per question; an empty list is the default when none are sent.
    /// </summary>
    [Key("answers")]
    public List<MessageUserQuestionAnswerDto> Answers { get; set; } = new();
}

using MessagePack;
using Orleans;
using KeyAttribute = MessagePack.KeyAttribute;

namespace CalsaBex.Models;

/// <summary>
/// The answer to one structured question: the chosen option labels or typed values, or a
/// rejection of the question.
/// </summary>
[GenerateSerializer]
[Alias("PCode.Models.MessageUserQuestionAnswerDto")]
[MessagePackObject]
public sealed class MessageUserQuestionAnswerDto
{
    [Id(0)] [Key("question")] public string Question { get; set; } = string.Empty;
    [Id(1)] [Key("values")] public List<string> Values { get; set; } = new();
    [Id(2)] [Key("rejected")] public bool Rejected { get; set; }
}

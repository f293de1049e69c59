using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class MessageUserQuestionItemDto
{
    [Id(0)] public string Question { get; set; } = string.Empty;
    [Id(1)] public string Header { get; set; } = string.Empty;
    [Id(2)] public bool MultiSelect { get; set; }
    [Id(3)] public List<MessageUserQuestionOptionDto> Options { get; set; } = [];
    [Id(4)] public bool AllowCustomAnswer { get; set; }
    [Id(5)] public bool IsSecret { get; set; }
}

using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class FrontendConfigCommonCommentsDto
{
    [Id(0)] public List<string> LineComments { get; set; } = [];
    [Id(1)] public List<string> FileComments { get; set; } = [];
    [Id(2)] public string LastModified { get; set; } = string.Empty;
    [Id(3)] public List<string> ExtraProperties { get; set; } = [];
}

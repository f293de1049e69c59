using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class FrontendConfigConfirmDialogDto
{
    [Id(0)] public bool GlobalEnabled { get; set; }
    [Id(1)] public List<FrontendConfigPostStateActionCatalogActionDto> Actions { get; set; } = [];
    [Id(2)] public List<string> ExtraProperties { get; set; } = [];
}

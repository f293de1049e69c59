using System.Collections.Generic;
using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Application.Contracts.Configuration;

public class DocumentSubjectThemesConfiguration
{
    public string DefaultThemeId { get; set; } = string.Empty;
    public List<DocumentSubjectThemeDto> Themes { get; set; } = [];
}

/*
 * Holds the document subject themes section: the list of themes and the id of the default theme.
 */
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Configuration;

public class DocumentSubjectThemesConfiguration
{
    public string DefaultThemeId { get; set; } = string.Empty;
    public List<DocumentSubjectThemeConfiguration> Themes { get; set; } = [];
}

/*
 * Carries a message and a project path, both starting as empty strings.
 */
namespace CalsaBex.Web.Controllers;

public class OpenInVsCodeResponseDto
{
    public string Message { get; set; } = string.Empty;
    public string ProjectPath { get; set; } = string.Empty;
}

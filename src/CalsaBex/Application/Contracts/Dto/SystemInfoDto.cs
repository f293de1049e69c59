/*
 * Carries server information for the client: whether it runs in a container, the server version
 * and deployment info, the default executor, document subject themes and their access, DLC
 * installation states, purchase guidance, a GitHub client id, and Discord and feedback links.
 */
using System.Collections.Generic;
using CalsaBex.Models;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class SystemInfoDto
{
    [Id(0)] public bool IsContainer { get; set; }
    [Id(1)] public string? DiscordLink { get; set; }
    [Id(2)] public string ServerVersion { get; set; } = string.Empty;
    [Id(3)] public DeploymentInfoDto DeploymentInfo { get; set; }
    [Id(4)] public AIProviderType? DefaultExecutorType { get; set; }
    [Id(5)] public string DefaultDocumentSubjectThemeId { get; set; } = string.Empty;
    [Id(6)] public List<DocumentSubjectThemeDto> DocumentSubjectThemes { get; set; } = [];
    [Id(7)] public DocumentSubjectThemeAccessDto DocumentSubjectThemeAccess { get; set; }
    [Id(8)] public List<DlcInstallationStateDto> DlcInstallationStates { get; set; } = [];
    [Id(9)] public TurboEnginePurchaseGuidanceDto TurboEnginePurchaseGuidance { get; set; }
    [Id(10)] public string GitHubClientId { get; set; } = string.Empty;
    [Id(11)] public string FeedbackLink { get; set; } = string.Empty;
    /// <summary>
    /// A separate flag from FeedbackLink; nothing in this type ties the two together.
    /// </summary>
    [Id(12)] public bool FeedbackEnabled { get; set; }
}

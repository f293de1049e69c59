using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class SystemInfoDto
{
    [Id(0)] public bool IsContainer { get; set; }
    [Id(1)] public string? DiscordLink { get; set; }
    [Id(2)] public string ServerVersion { get; set; } = string.Empty;
    [Id(3)] public DeploymentInfoDto DeploymentInfo { get; set; }
    [Id(4)] public string DefaultExecutorType { get; set; } = string.Empty;
    [Id(5)] public string DefaultDocumentSubjectThemeId { get; set; } = string.Empty;
    [Id(6)] public List<DocumentSubjectThemeDto> DocumentSubjectThemes { get; set; } = [];
    [Id(7)] public DocumentSubjectThemeAccessDto DocumentSubjectThemeAccess { get; set; }
    [Id(8)] public List<DlcInstallationStateDto> DlcInstallationStates { get; set; } = [];
    [Id(9)] public TurboEnginePurchaseGuidanceDto TurboEnginePurchaseGuidance { get; set; }
    [Id(10)] public string DeploymentType { get; set; } = string.Empty;
    [Id(11)] public List<string> Capabilities { get; set; } = [];
    [Id(12)] public string Platform { get; set; } = string.Empty;
    [Id(13)] public string? ContainerMountPath { get; set; }
    [Id(14)] public bool? ContainerFirstRunEnabled { get; set; }
    [Id(15)] public bool? HasWriteAccessToProjectRoot { get; set; }
    [Id(16)] public bool? HasGitInstalled { get; set; }
    [Id(17)] public bool? HasVsCodeInstalled { get; set; }
    [Id(18)] public bool CanLaunchHostPaths { get; set; }
    [Id(19)] public string Id { get; set; } = string.Empty;
    [Id(20)] public string? DisplayNameKey { get; set; }
    [Id(21)] public string DescriptionKey { get; set; } = string.Empty;
    [Id(22)] public int SortOrder { get; set; }
    [Id(23)] public List<string> PreviewSlotKeys { get; set; } = [];
    [Id(24)] public string GitHubClientId { get; set; } = string.Empty;
    [Id(25)] public string FeedbackLink { get; set; } = string.Empty;
    [Id(26)] public bool FeedbackEnabled { get; set; }
}

/*
 * Carries one branch variant as settable strings plus an integer priority; every string starts
 * empty rather than null, and the class itself checks no relation between the identifiers or
 * ReplaceMode.
 */
namespace CalsaBex.Application.Contracts.Dto;

public class AdventureBranchVariantDto
{
    public string VariantId { get; set; } = string.Empty;
    public string PluginId { get; set; } = string.Empty;
    public string BranchLineId { get; set; } = string.Empty;
    public string BranchStateId { get; set; } = string.Empty;
    public string SceneId { get; set; } = string.Empty;
    public string TargetSituationId { get; set; } = string.Empty;
    public int Priority { get; set; }
    public string ReplaceTitleKey { get; set; } = string.Empty;
    public string ReplaceSummaryKey { get; set; } = string.Empty;
    public string ReplaceDescriptionKey { get; set; } = string.Empty;
    public string ReplaceMode { get; set; } = string.Empty;
}

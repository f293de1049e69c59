using System.ComponentModel.DataAnnotations;

namespace CalsaBex.Models;

public class QuavazoAdventureProbeRequestedDto : SignalRDtoBase
{
    [Required]
    public required string ProbeId { get; set; }

    [Required]
    public required string HeroId { get; set; }

    public string? HeroName { get; set; }

    [Required]
    public required string PluginId { get; set; }

    [Required]
    public required string StyleId { get; set; }

    [Required]
    public required string SceneId { get; set; }

    [Required]
    public required string SceneTitleKey { get; set; }

    [Required]
    public required string SceneSummaryKey { get; set; }

    [Required]
    public required string FallbackTitle { get; set; }

    [Required]
    public required string FallbackSummary { get; set; }

    /// <summary>
    /// The value is a long, so serializers must not narrow it to a 32-bit number.
    /// </summary>
    [Required]
    public required long CostPowerM { get; set; }

    [Required]
    public required DateTime CreatedAtUtc { get; set; }

    [Required]
    public required DateTime ExpiresAtUtc { get; set; }

    /// <summary>
    /// Keys match case-insensitively, so "Name" and "name" collide. After deserialization the
    /// comparer may not be preserved.
    /// </summary>
    public Dictionary<string, string> TextArgs { get; set; } = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// The type string ends in ".v1". A shape change would call for a new suffix rather than
    /// editing this one.
    /// </summary>
    public QuavazoAdventureProbeRequestedDto()
    {
        Type = "quavazo.adventure.probe.requested.v1";
        Target = null;
    }
}

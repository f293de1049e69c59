/*
 * Defines a MessagePack message, derived from SignalRDtoBase, that requests an adventure probe for
 * a hero. The constructor sets Type to a versioned event name and clears Target. Scene text
 * travels both as keys and as fallback title and summary strings, alongside a TextArgs string map.
 */
using System.ComponentModel.DataAnnotations;
using MessagePack;
using KeyAttribute = MessagePack.KeyAttribute;

namespace CalsaBex.Models;

[MessagePackObject]
public class QuavazoAdventureProbeRequestedDto : SignalRDtoBase
{
    [Required]
    [Key("probeId")]
    public required string ProbeId { get; set; }

    [Required]
    [Key("heroId")]
    public required string HeroId { get; set; }

    [Key("heroName")]
    public string? HeroName { get; set; }

    [Required]
    [Key("pluginId")]
    public required string PluginId { get; set; }

    [Required]
    [Key("styleId")]
    public required string StyleId { get; set; }

    [Required]
    [Key("sceneId")]
    public required string SceneId { get; set; }

    [Required]
    [Key("sceneTitleKey")]
    public required string SceneTitleKey { get; set; }

    [Required]
    [Key("sceneSummaryKey")]
    public required string SceneSummaryKey { get; set; }

    [Required]
    [Key("fallbackTitle")]
    public required string FallbackTitle { get; set; }

    [Required]
    [Key("fallbackSummary")]
    public required string FallbackSummary { get; set; }

    [Required]
    [Key("costPowerM")]
    public required long CostPowerM { get; set; }

    [Required]
    [Key("createdAtUtc")]
    public required DateTime CreatedAtUtc { get; set; }

    [Required]
    [Key("expiresAtUtc")]
    public required DateTime ExpiresAtUtc { get; set; }

    /// <summary>
    /// Starts empty rather than null. The default instance matches keys ignoring case, so "Name"
    /// and "name" are the same entry.
    /// </summary>
    [Key("textArgs")]
    public Dictionary<string, string> TextArgs { get; set; } = new(StringComparer.OrdinalIgnoreCase);

    public QuavazoAdventureProbeRequestedDto()
    {
        Type = "quavazo.adventure.probe.requested.v1";
        Target = null;
    }
}

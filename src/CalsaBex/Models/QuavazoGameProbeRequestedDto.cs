/*
 * Defines a MessagePack message, derived from SignalRDtoBase, that holds only a probe id and its
 * creation and expiry times. The constructor sets Type to a versioned event name and clears
 * Target.
 */
using System.ComponentModel.DataAnnotations;
using MessagePack;
using KeyAttribute = MessagePack.KeyAttribute;

namespace CalsaBex.Models;

[MessagePackObject]
public class QuavazoGameProbeRequestedDto : SignalRDtoBase
{
    [Required]
    [Key("probeId")]
    public required string ProbeId { get; set; }

    [Required]
    [Key("createdAtUtc")]
    public required DateTime CreatedAtUtc { get; set; }

    [Required]
    [Key("expiresAtUtc")]
    public required DateTime ExpiresAtUtc { get; set; }

    public QuavazoGameProbeRequestedDto()
    {
        Type = "quavazo.game.probe.requested.v1";
        Target = null;
    }
}

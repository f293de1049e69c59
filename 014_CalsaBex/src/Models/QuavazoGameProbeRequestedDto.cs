using System.ComponentModel.DataAnnotations;

namespace CalsaBex.Models;

public class QuavazoGameProbeRequestedDto : SignalRDtoBase
{
    [Required]
    public required string ProbeId { get; set; }

    [Required]
    public required DateTime CreatedAtUtc { get; set; }

    [Required]
    public required DateTime ExpiresAtUtc { get; set; }

    /// <summary>
    /// Every message of this type carries this fixed type string. Target is left null.
    /// </summary>
    public QuavazoGameProbeRequestedDto()
    {
        Type = "quavazo.game.probe.requested.v1";
        Target = null;
    }
}

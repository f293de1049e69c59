using System.ComponentModel.DataAnnotations;
using MessagePack;
using KeyAttribute = MessagePack.KeyAttribute;

namespace CalsaBex.Models;

/// <summary>
/// A token-usage alert of one kind for one provider's quota window, pushed to every client.
/// </summary>
[MessagePackObject]
public sealed class TokenUsageAlertRaisedDto : SignalRDtoBase
{
    [Required]
    [Key("kind")]
    public required string Kind { get; set; }

    [Key("provider")]
    public string? Provider { get; set; }

    [Key("windowKind")]
    public string? WindowKind { get; set; }

    public TokenUsageAlertRaisedDto()
    {
        Type = "tokenmonitor.usage.alert.v1";
    }
}

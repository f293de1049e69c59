using System.ComponentModel.DataAnnotations;
using MessagePack;
using KeyAttribute = MessagePack.KeyAttribute;

namespace CalsaBex.Models;

/// <summary>
/// Notification ping for the scheduled-plans SignalR stream. Sent after any
/// CRUD, lifecycle, or output change for a <see cref="ScheduledPlan"/> in the
/// project group. Subscribers respond by calling
/// <c>GetScheduledProjectPlansRequest</c> — the push is a refresh signal, not
/// a full snapshot.
/// </summary>
[MessagePackObject]
public sealed class ScheduledPlansChangedDto
{
    /// <summary>
    /// Carries only the project id; subscribers must refetch plans themselves because no plan data
    /// rides on this ping.
    /// </summary>
    [Key("projectId")]
    [Required]
    public required string ProjectId { get; set; }
}

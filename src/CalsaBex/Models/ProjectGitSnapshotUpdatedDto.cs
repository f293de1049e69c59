/*
 * Wraps one project's git snapshot with its project id, an optional reason and an optional refresh
 * time. The payload is serialized by MessagePack under camelCase keys, and the constructor sets a
 * fixed versioned event type and a null Target.
 */
using System.ComponentModel.DataAnnotations;
using MessagePack;
using KeyAttribute = MessagePack.KeyAttribute;

namespace CalsaBex.Models;

[MessagePackObject]
public class ProjectGitSnapshotUpdatedDto : SignalRDtoBase
{
    [Required]
    [Key("projectId")]
    public required string ProjectId { get; set; }

    [Required]
    [Key("snapshot")]
    public required ProjectGitSnapshotSignalRDto Snapshot { get; set; }

    [Key("reason")]
    public string? Reason { get; set; }

    [Key("refreshedAtUtc")]
    public DateTime? RefreshedAtUtc { get; set; }

    public ProjectGitSnapshotUpdatedDto()
    {
        Type = "project.git.snapshot.updated.v1";
        Target = null;
    }
}

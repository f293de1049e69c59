/*
 * Describes one file's Git status as a plain class with no MessagePack keys. Path, Status, Staged
 * and LastModifiedTime must be set, while OldPath and the line-count and binary details may be
 * left null.
 */
using System.ComponentModel.DataAnnotations;

namespace CalsaBex.Models;

public class ProjectGitFileStatusSignalRDto
{
    [Required]
    public required string Path { get; set; }
    [Required]
    public required string Status { get; set; }
    [Required]
    public required bool Staged { get; set; }
    public string? OldPath { get; set; }
    [Required]
    public required DateTime LastModifiedTime { get; set; }
    public int? AddedLineCount { get; set; }
    public int? DeletedLineCount { get; set; }
    public bool? IsBinary { get; set; }
}

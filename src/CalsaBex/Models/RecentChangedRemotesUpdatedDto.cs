/*
 * Publishes the list of recently changed remotes as a MessagePack SignalR payload. Each entry
 * requires the remote URL, display name, host, a GitHub flag and its last change time.
 */
using System.ComponentModel.DataAnnotations;
using MessagePack;
using KeyAttribute = MessagePack.KeyAttribute;

namespace CalsaBex.Models;

[MessagePackObject]
public class RecentChangedRemotesUpdatedDto : SignalRDtoBase
{
    /// <summary>
    /// Defaults to an empty list. RequiredAttribute only rejects null for non-string values, so an
    /// empty list still passes validation.
    /// </summary>
    [Required]
    [Key("items")]
    public List<RecentChangedRemoteSignalRDto> Items { get; set; } = [];

    public RecentChangedRemotesUpdatedDto()
    {
        Type = "recent.changed.remotes.updated.v1";
        Target = null;
    }
}

[MessagePackObject]
public class RecentChangedRemoteSignalRDto
{
    [Required]
    [Key("remoteUrl")]
    public required string RemoteUrl { get; set; }

    [Required]
    [Key("displayName")]
    public required string DisplayName { get; set; }

    [Required]
    [Key("host")]
    public required string Host { get; set; }

    [Required]
    [Key("isGitHub")]
    public required bool IsGitHub { get; set; }

    [Required]
    [Key("lastChangedAtUtc")]
    public required DateTime LastChangedAtUtc { get; set; }
}

/*
 * Response shapes for recently changed git remotes: each item gives the URL, display name, host, a
 * GitHub flag and the last change time.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace CalsaBex.DomainServices;

public class RecentChangedRemoteDto
{
    /// <summary>
    /// Each property is both `required`, forcing it to be set when the object is created, and
    /// marked [Required] for DataAnnotations validation.
    /// </summary>
    [Required]
    public required string RemoteUrl { get; set; }

    [Required]
    public required string DisplayName { get; set; }

    [Required]
    public required string Host { get; set; }

    [Required]
    public required bool IsGitHub { get; set; }

    [Required]
    public required DateTime LastChangedAtUtc { get; set; }
}

public class RecentChangedRemotesResponseDto
{
    /// <summary>
    /// Starts as an empty list, so an empty result serializes as an empty array rather than null.
    /// </summary>
    [Required]
    public List<RecentChangedRemoteDto> Items { get; set; } = [];
}

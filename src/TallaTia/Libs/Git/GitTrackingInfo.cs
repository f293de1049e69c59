namespace TallaTia.Libs.Git;

/// <summary>
/// Describes the upstream tracking relationship for the current branch.
/// </summary>
/// <param name="Upstream">The configured upstream branch.</param>
/// <param name="Ahead">The number of local commits ahead of upstream.</param>
/// <param name="Behind">The number of upstream commits behind local.</param>
public sealed record GitTrackingInfo(string? Upstream, int Ahead, int Behind);

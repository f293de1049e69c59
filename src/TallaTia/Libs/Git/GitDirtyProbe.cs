namespace TallaTia.Libs.Git;

/// <summary>
/// Describes whether a repository contains uncommitted changes.
/// </summary>
/// <param name="HasChanges">A value indicating whether the repository has changes.</param>
/// <param name="Branch">The detected branch name when available.</param>
/// <param name="IsConclusive">
/// True when the caller can trust the result as a definitive clean or dirty signal.
/// False when Git could not prove the repository is clean.
/// </param>
/// <param name="Message">Optional detail about degraded or inconclusive probing.</param>
/// <param name="Tracking">Optional upstream tracking information.</param>
public sealed record GitDirtyProbe(
    bool HasChanges,
    string? Branch,
    bool IsConclusive = true,
    string? Message = null,
    GitTrackingInfo? Tracking = null);

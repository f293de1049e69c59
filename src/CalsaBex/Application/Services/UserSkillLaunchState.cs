/*
 * Immutable records for a skill launch snapshot: each base carries its availability and its
 * skills, and each skill repeats its base's id and label alongside its status, fingerprint and
 * problem codes.
 */
using System.Collections.Generic;

namespace CalsaBex.Application.Services;

public sealed record UserSkillLaunchSnapshot(
    IReadOnlyList<UserSkillLaunchBaseState> Bases);

public sealed record UserSkillLaunchBaseState(
    string BaseId,
    string Label,
    string Path,
    bool Available,
    string? UnavailableReason,
    IReadOnlyList<UserSkillLaunchSkillState> Skills);

public sealed record UserSkillLaunchSkillState(
    string BaseId,
    string BaseLabel,
    string Slug,
    string SkillPath,
    string Fingerprint,
    bool GlobalEnabled,
    string Status,
    string? ConflictsWith,
    IReadOnlyList<string> ProblemCodes);

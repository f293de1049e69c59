/*
 * Plain data carriers for installing and uninstalling skills: an install request, its final
 * result, and a stream event that repeats the result's fields plus an event type and the latest
 * line, so progress updates and the final outcome share one shape. Non-nullable strings start as
 * empty rather than null, and each timestamp is set in UTC when the object is built.
 */
using System;
using System.Text.Json.Serialization;

namespace CalsaBex.Application.Contracts.Dto;

public sealed class InstallSkillRequestDto
{
    public string Id { get; set; } = string.Empty;

    public string Source { get; set; } = string.Empty;

    public string SkillSlug { get; set; } = string.Empty;

    public string? Version { get; set; }

    public string? InstallTarget { get; set; }

    /// <summary>
    /// Version, InstallTarget and SkillBaseId are optional and stay null unless the caller sets
    /// them.
    /// </summary>
    public string? SkillBaseId { get; set; }
}

public sealed class InstallSkillResultDto
{
    public string SkillId { get; set; } = string.Empty;

    public string Source { get; set; } = string.Empty;

    public string SkillSlug { get; set; } = string.Empty;

    public string? NormalizedSkillKey { get; set; }

    public string? InstallReference { get; set; }

    public string? CommandPreview { get; set; }

    public string? Version { get; set; }

    /// <summary>
    /// This enum property has no initializer, so it holds the enum's zero value until something
    /// assigns it.
    /// </summary>
    public HeroAgentCliInstallStatus Status { get; set; }

    public string? UserMessage { get; set; }

    public string? DiagnosticMessage { get; set; }

    public string? InstallTarget { get; set; }

    public string? SkillBaseId { get; set; }

    /// <summary>
    /// The timestamp is taken when the object is constructed, not when it is sent, and the setter
    /// can overwrite it.
    /// </summary>
    public DateTimeOffset OccurredAt { get; set; } = DateTimeOffset.UtcNow;
}

public sealed class InstallSkillStreamEventDto
{
    public string EventType { get; set; } = string.Empty;

    public string SkillId { get; set; } = string.Empty;

    public string Source { get; set; } = string.Empty;

    public string SkillSlug { get; set; } = string.Empty;

    public string? NormalizedSkillKey { get; set; }

    public string? InstallReference { get; set; }

    public string? CommandPreview { get; set; }

    public string? Version { get; set; }

    public HeroAgentCliInstallStatus Status { get; set; }

    public string? UserMessage { get; set; }

    public string? DiagnosticMessage { get; set; }

    /// <summary>
    /// Only the stream event carries this field; the final result has no per-line output.
    /// </summary>
    public string? LatestLine { get; set; }

    public string? InstallTarget { get; set; }

    public string? SkillBaseId { get; set; }

    public DateTimeOffset OccurredAt { get; set; } = DateTimeOffset.UtcNow;
}

public sealed class UninstallLocalSkillRequestDto
{
    /// <summary>
    /// Uninstall names the skill by name alone, unlike the install request, which uses an id, a
    /// source and a slug.
    /// </summary>
    public string SkillName { get; set; } = string.Empty;
}

public sealed class UninstallLocalSkillResultDto
{
    public string SkillName { get; set; } = string.Empty;

    public HeroAgentCliInstallStatus Status { get; set; }

    public string? UserMessage { get; set; }

    public string? DiagnosticMessage { get; set; }

    public DateTimeOffset OccurredAt { get; set; } = DateTimeOffset.UtcNow;
}

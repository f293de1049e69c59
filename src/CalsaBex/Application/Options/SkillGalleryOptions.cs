/*
 * Holds the skill gallery settings read from the section named by SectionName, with a default of
 * one seed search that has an empty query and allows two ClawHub sources.
 */
using System;
using System.Collections.Generic;
using TallaTia.Libs.Skills.ClawHub;

namespace CalsaBex.Application.Options;

public sealed class SkillGallerySeedSearchOptions
{
    public string Query { get; set; } = string.Empty;

    /// <summary>
    /// Empty by default; the default seed search below fills it with the two ClawHub source names.
    /// </summary>
    public List<string> AllowedSources { get; set; } = new();
}

public sealed class SkillGalleryOptions
{
    public const string SectionName = "PCode:SkillGallery";

    public List<SkillGallerySeedSearchOptions> SeedSearches { get; set; } =
        new()
        {
            new SkillGallerySeedSearchOptions
            {
                Query = "",
                AllowedSources = new List<string>
                {
                    ClawHubClient.SourceInfoSh,
                    ClawHubClient.SourceSkillsRo,
                },
            },
        };

    public List<string> SeedQueries { get; set; } = new();

    public int LimitPerQuery { get; set; } = 0;

    public TimeSpan CacheDuration { get; set; } = TimeSpan.FromMinutes(3);

    /// <summary>
    /// Kept apart from CacheDuration, so audit results can outlast gallery results: by default
    /// seven days against three minutes.
    /// </summary>
    public TimeSpan AuditCacheDuration { get; set; } = TimeSpan.FromDays(7);

    public TimeSpan AuditTimeout { get; set; } = TimeSpan.FromSeconds(45);
}

/*
 * Holds one prompt file's parsed content and file facts as an Orleans-serializable record. The Id
 * numbers fix each field's serialized slot, so renumbering them breaks compatibility with any copy
 * written under the old numbers.
 */
using System;
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

/// <summary>
/// One prompt file: its front matter split off from the body, and its state in the prompt index.
/// </summary>
[GenerateSerializer]
public class ProjectPromptDto
{
    [Id(0)] public string RelativePath { get; set; } = string.Empty;
    [Id(1)] public string FileName { get; set; } = string.Empty;
    [Id(2)] public string Title { get; set; } = string.Empty;
    [Id(3)] public string? Description { get; set; }
    [Id(4)] public string? Version { get; set; }
    [Id(5)] public Dictionary<string, string> Metadata { get; set; } = new();
    [Id(6)] public string FrontMatter { get; set; } = string.Empty;
    [Id(7)] public string Body { get; set; } = string.Empty;
    [Id(8)] public bool BodyTruncated { get; set; }
    [Id(9)] public string? FrontMatterError { get; set; }
    /// <summary>
    /// Plain text rather than an enum, so nothing in this type limits which index states it may
    /// hold.
    /// </summary>
    [Id(10)] public string IndexStatus { get; set; } = string.Empty;
    [Id(11)] public string Hash { get; set; } = string.Empty;
    /// <summary>
    /// Size is a long, so sizes beyond int's 2 GiB range still fit.
    /// </summary>
    [Id(12)] public long Size { get; set; }
    [Id(13)] public DateTimeOffset ModifiedAt { get; set; }
}

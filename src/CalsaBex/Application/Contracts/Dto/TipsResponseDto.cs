using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using Orleans;

namespace CalsaBex.Application.Contracts.Dto;

/// <summary>
/// Payload of a per-locale tips file.
/// </summary>
[GenerateSerializer]
public class TipsResponseDto
{
    /// <summary>
    /// Wire format version.
    /// </summary>
    [Id(0)]
    public string SchemaVersion { get; set; }

    /// <summary>
    /// BCP-47 locale tag, e.g. "en-US", "zh-CN".
    /// </summary>
    [Id(1)]
    public string Locale { get; set; }

    /// <summary>
    /// Date string this file was published.
    /// </summary>
    [Id(2)]
    public string UpdatedAt { get; set; }

    /// <summary>
    /// Ordered list of tip entries.
    /// </summary>
    [Id(3)]
    public List<TipEntryDto> Tips { get; set; }
}

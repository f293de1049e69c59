/*
 * Avatar metadata exchanged through Orleans: GenerateSerializer builds its serializer, each
 * [Id(n)] names a field in the wire format and the Alias string names the type, so both must stay
 * unchanged for already serialized data to read back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Orleans;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
[Alias("PCode.Application.Contracts.Dto.HeroCustomAvatarDto")]
public class HeroCustomAvatarDto
{
    [Id(0), StringLength(64)]
    public string AvatarId { get; set; }

    [Id(1), StringLength(64)]
    public string UploadToken { get; set; }

    [Id(2), StringLength(64)]
    public string DraftToken { get; set; }

    [Id(3), StringLength(260)]
    public string FileName { get; set; }

    [Id(4), StringLength(100)]
    public string ContentType { get; set; }

    [Id(5)]
    public DateTime? UpdatedAtUtc { get; set; }

    [Id(6)]
    public int SortOrder { get; set; }

    [Id(7)]
    public bool IsStaged { get; set; }

    [Id(8)]
    public bool IsMissing { get; set; }

    /// <summary>
    /// Preview URL keys compare ordinally, so "Small" and "small" are separate entries; a
    /// dictionary assigned through the setter keeps its own comparer instead.
    /// </summary>
    [Id(9)]
    public Dictionary<string, string> PreviewUrlsBySize { get; set; } = new Dictionary<string, string>(StringComparer.Ordinal);
}

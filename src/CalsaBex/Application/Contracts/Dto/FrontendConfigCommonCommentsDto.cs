using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace CalsaBex.Application.Contracts.Dto;

/// <summary>The reusable line and file comments; LastModified is Unix milliseconds.</summary>
public sealed class FrontendConfigCommonCommentsDto
{
    public List<FrontendConfigCommonCommentDto> LineComments { get; set; } = [];
    public List<FrontendConfigCommonCommentDto> FileComments { get; set; } = [];
    public long LastModified { get; set; }

    /// <summary>Unknown JSON properties, kept so that an update can reject them.</summary>
    [JsonExtensionData]
    public IDictionary<string, JsonElement>? ExtraProperties { get; set; }
}

using System;
using System.Collections.Generic;

namespace CalsaBex.Models;

/// <summary>
/// 文本内容块
/// </summary>
[Serializable]
[GenerateSerializer]
public class TextContentBlock : MessageContentBlock
{
    /// <summary>
    /// Text may be null. Format defaults to Plain, so a block built without a format counts as
    /// plain text.
    /// </summary>
    [Id(4)]
    public string? Text { get; set; }

    /// <summary>
    /// 文本格式
    /// </summary>
    [Id(5)]
    public TextFormat Format { get; set; } = TextFormat.Plain;

    /// <summary>
    /// 引用来源
    /// </summary>
    [Id(6)]
    public List<Citation>? Citations { get; set; }
}

/*
 * An Orleans-serializable annotation on a range of lines, with the original text, the block type,
 * the annotation text, a timestamp and a client-supplied id. Validation attributes cover API
 * input. The Alias fixes the type's serialized identity to a string that differs from the C#
 * namespace, and each Id fixes a member's slot. Renaming the type or moving it therefore keeps
 * wire compatibility only if the Alias and Id values stay unchanged.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Orleans;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
[Alias("PCode.Application.Contracts.Dto.BlockAnnotationDto")]
public class BlockAnnotationDto
{
    /// <summary>
    /// 块起始行号
    /// </summary>
    [Required]
    [Id(0)]
    public int StartLineNumber { get; set; }

    /// <summary>
    /// 块结束行号
    /// </summary>
    [Required]
    [Id(1)]
    public int EndLineNumber { get; set; }

    /// <summary>
    /// 标注对应的原始文本片段
    /// </summary>
    [Id(2)]
    [Required]
    public string OriginalContent { get; set; } = string.Empty;

    /// <summary>
    /// 块类型：addition、deletion、modification、mixed
    /// </summary>
    [Id(3)]
    [Required]
    public string BlockType { get; set; } = string.Empty;

    /// <summary>
    /// 标注文本
    /// </summary>
    [Required]
    [StringLength(1000)]
    [Id(4)]
    public string AnnotationText { get; set; } = string.Empty;

    /// <summary>
    /// 创建时间戳
    /// </summary>
    [Required]
    [Id(5)]
    public DateTime Timestamp { get; set; }

    /// <summary>
    /// 标注项唯一标识符（由前端生成）
    /// </summary>
    [Required]
    [Id(6)]
    public string Id { get; set; } = string.Empty;
}

using System.ComponentModel.DataAnnotations;
using Orleans;

namespace CalsaBex.Application.Contracts.Dto;

/// <summary>
/// Data transfer object for file-level annotations.
/// </summary>
[GenerateSerializer]
[Alias("PCode.Application.Contracts.Dto.FileAnnotationDto")]
public class FileAnnotationDto
{
    /// <summary>
    /// File name.
    /// </summary>
    [Required]
    [Id(0)]
    public string FileName { get; set; } = string.Empty;

    /// <summary>
    /// File path.
    /// </summary>
    [Required]
    [Id(1)]
    public string FilePath { get; set; } = string.Empty;

    /// <summary>
    /// Block-level annotations for this file.
    /// </summary>
    [Id(2)]
    public List<BlockAnnotationDto> BlockAnnotations { get; set; } = new();

    /// <summary>
    /// Optional file-level annotation text.
    /// Set only for 0-line (or 0-block) files to support a single comment per file.
    /// </summary>
    [Id(3)]
    public string? FileAnnotation { get; set; }
}

using System.ComponentModel.DataAnnotations;
using Orleans;

namespace CalsaBex.Application.Contracts.Dto;

/// <summary>
/// Data transfer object for annotation submission request.
/// </summary>
[GenerateSerializer]
[Alias("PCode.Application.Contracts.Dto.AnnotationSubmissionDto")]
public class AnnotationSubmissionDto
{
    /// <summary>
    /// Session identifier for this annotation submission.
    /// </summary>
    [Required]
    [Id(0)]
    public string SessionId { get; set; } = string.Empty;

    /// <summary>
    /// List of file annotations being submitted.
    /// </summary>
    [Required]
    [Id(1)]
    public List<FileAnnotationDto> Files { get; set; } = new();

    /// <summary>
    /// Total number of annotations in this submission.
    /// </summary>
    [Required]
    [Id(2)]
    public int TotalAnnotations { get; set; }

    /// <summary>
    /// Timestamp when annotations were submitted.
    /// </summary>
    [Required]
    [Id(3)]
    public DateTime SubmittedAt { get; set; }

    /// <summary>
    /// Optional global system prompt to be applied across all annotations in this submission.
    /// </summary>
    [Id(4)]
    public string? GlobalPrompt { get; set; }
}

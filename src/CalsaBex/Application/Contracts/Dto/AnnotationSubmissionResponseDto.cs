/*
 * Response for an annotation submission, carrying a required message plus counts of annotations
 * and files.
 */
using System.ComponentModel.DataAnnotations;

namespace CalsaBex.Application.Contracts.Dto;

public class AnnotationSubmissionResponseDto
{
    [Required]
    public string Message { get; set; } = string.Empty;

    public int AnnotationCount { get; set; }

    public int FileCount { get; set; }
}

/*
 * Holds the state of a prompt image in a form that Orleans can serialize and data annotations can
 * validate, with length limits on most of its text fields.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using Orleans;
using Orleans.Serialization;
using CalsaBex.Models;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer, Alias("PCode.Application.Contracts.Dto.PromptImageSummaryDto")]
public class PromptImageSummaryDto
{
    /// <summary>
    /// Defaults to "unavailable" when unset; Required and the 32-character limit apply only where
    /// data annotations are actually validated.
    /// </summary>
    [Id(0), Required, StringLength(32)]
    public string Status { get; set; } = "unavailable";

    /// <summary>
    /// Url alone among the text fields has no length limit.
    /// </summary>
    [Id(1)] public string? Url { get; set; }

    [Id(2), StringLength(500)] public string? Alt { get; set; }

    [Id(3), StringLength(128)] public string? Signature { get; set; }

    [Id(4)] public DateTime? UpdatedAt { get; set; }

    [Id(5), StringLength(100)] public string? StageStyleKey { get; set; }

    [Id(6), StringLength(200)] public string? StageStyleLabel { get; set; }

    [Id(7), StringLength(200)] public string? ArtStyle { get; set; }

    [Id(8), StringLength(100)] public string? DisplayMode { get; set; }

    [Id(9), StringLength(500)] public string? PromptDirection { get; set; }

    [Id(10), StringLength(100)] public string? Source { get; set; }

    [Id(11), StringLength(1000)] public string? ErrorMessage { get; set; }
}

/*
 * Carries one prompt for the prompt list: scenario and locale, optional version, description and
 * icon, stage style key and label, art style, display mode and direction, an image summary, tags
 * and the scenario configuration.
 */
using System.Collections.Generic;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.ClaudeHelper.Prompts.Models;

namespace CalsaBex.Application.DTOs;

/// <summary>One loaded prompt as the prompt list shows it; <see cref="Id"/> is "Scenario.Locale".</summary>
public class PromptDTO
{
    public string Id { get; set; } = string.Empty;
    public string Scenario { get; set; } = string.Empty;
    public string Locale { get; set; } = string.Empty;
    public string? Version { get; set; }
    public string? Description { get; set; }
    public string? Icon { get; set; }
    public string? StageStyleKey { get; set; }
    public string? StageStyleLabel { get; set; }
    public string? ArtStyle { get; set; }
    public string? DisplayMode { get; set; }
    public string? PromptDirection { get; set; }
    public PromptImageSummaryDto? ImageSummary { get; set; }
    public List<string> Tags { get; set; } = [];
    /// <summary>
    /// ScenarioConfiguration reuses the PromptScenarioConfiguration type from the prompt models
    /// rather than a DTO of its own.
    /// </summary>
    public PromptScenarioConfiguration? ScenarioConfiguration { get; set; }
}

/*
 * Declares planning direction shapes: an Orleans-serializable on/off toggle keyed by id, and
 * immutable records for a direction's definition and its resolved state.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using Orleans;
using Volo.Abp.Application.Dtos;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class PlanningDirectionOptionDto
{
    [Id(0)] public string? Id { get; set; }

    [Id(1)] public bool Enabled { get; set; }
}

public sealed record ProposalPlanningDirectionDefinition(
    string Id,
    string Label,
    bool DefaultEnabled);

/// <summary>
/// Keeps DefaultEnabled beside Enabled, so a caller can tell an override from the default.
/// </summary>
public sealed record ProposalPlanningDirectionState(
    string Id,
    string Label,
    bool Enabled,
    bool DefaultEnabled,
    string Source);

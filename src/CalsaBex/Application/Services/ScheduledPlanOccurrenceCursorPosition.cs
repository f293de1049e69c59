/*
 * Records a paging position in occurrence results: query, occurrence time, plan id, and
 * fingerprint.
 */
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Models;

namespace CalsaBex.Application.Services;

public sealed record ScheduledPlanOccurrenceCursorPosition(
    ScheduledPlanOccurrenceQuery Query,
    DateTimeOffset OccurrenceAt,
    string PlanId,
    string Fingerprint);

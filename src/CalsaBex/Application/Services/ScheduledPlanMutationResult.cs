/*
 * Carries a scheduled plan together with its validation errors, serialized as JSON "plan" and
 * "errors".
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace CalsaBex.Application.Services;

public sealed record ScheduledPlanMutationResult(
    [property: JsonPropertyName("plan")] CalsaBex.Models.ScheduledPlan Plan,
    [property: JsonPropertyName("errors")] IReadOnlyList<ScheduledPlanValidationError> Errors);

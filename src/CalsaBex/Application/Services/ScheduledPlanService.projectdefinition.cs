/*
 * Carries read results together: folder readability, an optional signature, loaded plans and any
 * problems found.
 */
using System.Text.Json;
using CalsaBex.Models;

namespace CalsaBex.Application.Services;

public sealed record ProjectScheduledPlanDefinitionRead(
    bool FolderReadable,
    string? Signature,
    IReadOnlyList<ScheduledPlan> Plans,
    IReadOnlyList<ScheduledPlanDefinitionProblem> Problems);

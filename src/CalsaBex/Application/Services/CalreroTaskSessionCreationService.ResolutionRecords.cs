using Microsoft.Extensions.Caching.Hybrid;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Primitives;
using CalsaBex.Application.DTOs;
using CalsaBex.DomainServices;
using CalsaBex.Models;
using Microsoft.Extensions.DependencyInjection;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Volo.Abp.DependencyInjection;

namespace CalsaBex.Application.Services;

/// <summary>
/// Creates ordinary Agent sessions and Preset Task sessions for the CalreroTask bus.
/// </summary>
public sealed partial class CalreroTaskSessionCreationService : ICalreroTaskSessionCreationService, ITransientDependency
{
    /// <summary>
    /// Outcome of choosing a script and agent for a session. Error is nullable, so a non-null value
    /// presumably marks a failed pick; the other members stay non-nullable strings.
    /// </summary>
    // A repeat of the record in CalreroTaskSessionCreationService.TargetScopes.cs (whose Error
    // defaults to null, as the callers need), so it stays here as text only.
    /*private sealed record CalreroTaskScenarioResolution(
        string ScriptKey,
        AIProviderType? ExecutorType,
        string Source,
        string HeroId,
        string HeroName,
        string? Error);*/

    /// <summary>
    /// IsGuidHeroOverride separates an override given by GUID from other override forms, and
    /// ExecutorType may be null.
    /// </summary>
    private sealed record CalreroTaskManualHeroOverrideResolution(
        bool IsGuidHeroOverride,
        string? Error,
        string HeroId,
        AIProviderType? ExecutorType,
        string HeroName);

    /// <summary>
    /// Carries the chosen definition, prompt selection and context together so later steps do not
    /// resolve them again.
    /// </summary>
    private sealed record ResolvedPresetTaskRequest(
        PresetTaskDefinition Definition,
        string EffectivePromptId,
        string PromptLocale,
        string AgentFamily,
        PresetTaskResolvedPromptSelection PromptSelection,
        Dictionary<string, object> PromptContext,
        Dictionary<string, object> Metadata,
        List<TargetRepositoryDto> TargetRepositories);

    /// <summary>
    /// SelectAllAccessType and SelectAllFallback default to null and false, so only select-all
    /// results need to set them.
    /// </summary>
    private sealed record TargetRepositoriesResolution(
        bool Success,
        List<TargetRepositoryDto> Repositories,
        string? FailureMessage,
        string? SelectAllAccessType = null,
        bool SelectAllFallback = false);
}

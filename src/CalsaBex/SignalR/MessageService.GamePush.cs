/*
 * Turns game-layer and OmniRoute domain objects into SignalR DTOs and broadcasts them to all hub
 * clients. Each public send null-checks its argument, builds the DTO, logs at debug level and then
 * awaits the typed client call on _hubContext.Clients.All. The adventure run pushes share
 * MapAdventureRun, which uses MapAdventureRunStep for every step, so the snapshot, step and
 * completion pushes all send the same run shape. String-keyed maps are copied into new
 * dictionaries with case-insensitive keys instead of being passed through.
 */
using System.Text.Json;
using Microsoft.Extensions.Logging;
using CalsaBex.Models;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.DomainServices;

namespace CalsaBex.SignalR;

/// <summary>
/// Pushes of the game layer (adventure runs, probes, the hero status bar) and of the OmniRoute
/// status summary. Each goes to every connected client.
/// </summary>
public partial class MessageService
{
    /// <summary>
    /// Sends the whole mapped run, steps included, on each snapshot push; the null check throws
    /// before anything is logged or sent.
    /// </summary>
    public async Task SendAdventureRunSnapshotUpdatedAsync(AdventureRunSnapshotDto run)
    {
        ArgumentNullException.ThrowIfNull(run);
        _logger.LogDebug("Broadcasting AdventureRunSnapshotUpdatedDto for run {RunId} status {Status}", run.RunId, run.Status);
        await _hubContext.Clients.All.AdventureRunSnapshotUpdated(new AdventureRunSnapshotUpdatedDto { Run = MapAdventureRun(run) });
    }

    /// <summary>
    /// Run carries the full mapped list from run.Steps, while Step carries only the step passed in.
    /// Both are mapped by the same method, so they have the same shape.
    /// </summary>
    public async Task SendAdventureRunStepUpdatedAsync(AdventureRunSnapshotDto run, AdventureRunStepDto step)
    {
        ArgumentNullException.ThrowIfNull(run);
        ArgumentNullException.ThrowIfNull(step);
        _logger.LogDebug("Broadcasting AdventureRunStepUpdatedDto for run {RunId} step {StepIndex}", run.RunId, step.StepIndex);
        await _hubContext.Clients.All.AdventureRunStepUpdated(new AdventureRunStepUpdatedDto
        {
            Run = MapAdventureRun(run),
            Step = MapAdventureRunStep(step)
        });
    }

    /// <summary>
    /// Carries the same run shape as the snapshot push; only the client method differs, which is
    /// how clients tell completion apart from an ordinary update.
    /// </summary>
    public async Task SendAdventureRunCompletedAsync(AdventureRunSnapshotDto run)
    {
        ArgumentNullException.ThrowIfNull(run);
        _logger.LogDebug("Broadcasting AdventureRunCompletedDto for run {RunId}", run.RunId);
        await _hubContext.Clients.All.AdventureRunCompleted(new AdventureRunCompletedDto { Run = MapAdventureRun(run) });
    }

    public async Task SendQuavazoAdventureProbeRequestedAsync(AdventureProbePayloadDto probe)
    {
        ArgumentNullException.ThrowIfNull(probe);
        // Fields are copied one to one. TextArgs becomes a new case-insensitive dictionary, so
        // keys that differ only in case, such as "Name" and "name", make the constructor throw an
        // ArgumentException before anything is broadcast.
        var dto = new QuavazoAdventureProbeRequestedDto
        {
            ProbeId = probe.ProbeId,
            HeroId = probe.HeroId,
            HeroName = probe.HeroName,
            PluginId = probe.PluginId,
            StyleId = probe.StyleId,
            SceneId = probe.SceneId,
            SceneTitleKey = probe.SceneTitleKey,
            SceneSummaryKey = probe.SceneSummaryKey,
            FallbackTitle = probe.FallbackTitle,
            FallbackSummary = probe.FallbackSummary,
            CostPowerM = probe.CostPowerM,
            CreatedAtUtc = probe.CreatedAtUtc,
            ExpiresAtUtc = probe.ExpiresAtUtc,
            TextArgs = new Dictionary<string, string>(probe.TextArgs, StringComparer.OrdinalIgnoreCase)
        };
        // Logging comes before the awaited send, so the debug line appears even when the broadcast
        // then fails.
        _logger.LogDebug("Broadcasting QuavazoAdventureProbeRequestedDto for probe {ProbeId} hero {HeroId}", probe.ProbeId, probe.HeroId);
        await _hubContext.Clients.All.QuavazoAdventureProbeRequested(dto);
    }

    public async Task SendHeroStatusBarHistoryUpdatedAsync(HeroStatusBarHistoryRecord item)
    {
        ArgumentNullException.ThrowIfNull(item);
        // Only HeroName gets a fallback, an empty string. A blank or whitespace PayloadJson
        // becomes a null Payload; otherwise it is parsed and the root cloned, because Clone gives
        // an element that stays valid apart from its JsonDocument. Invalid JSON throws a
        // JsonException, and nothing is sent.
        var dto = new HeroStatusBarHistoryUpdatedDto
        {
            HistoryKey = item.HistoryKey,
            HeroId = item.HeroId,
            HeroName = item.HeroName ?? string.Empty,
            HeroIcon = item.HeroIcon,
            EventType = item.EventType.ToWireName(),
            OccurredAtUtc = item.OccurredAtUtc,
            SourceCategory = item.SourceCategory,
            SourceId = item.SourceId,
            Summary = item.Summary,
            Status = item.Status,
            ExperienceDelta = item.ExperienceDelta,
            LevelBefore = item.LevelBefore,
            LevelAfter = item.LevelAfter,
            Payload = string.IsNullOrWhiteSpace(item.PayloadJson)
                ? null
                : JsonDocument.Parse(item.PayloadJson).RootElement.Clone()
        };
        _logger.LogDebug("Broadcasting HeroStatusBarHistoryUpdatedDto {HistoryKey} for hero {HeroId}", item.HistoryKey, item.HeroId);
        await _hubContext.Clients.All.HeroStatusBarHistoryUpdated(dto);
    }

    /// <summary>
    /// Flattens the settings response's three parts, settings, runtime status and model catalog,
    /// into their SignalR DTOs field by field.
    /// </summary>
    public async Task SendOmniRouteStatusSummaryUpdatedAsync(OmniRouteSettingsResponseDto summary)
    {
        ArgumentNullException.ThrowIfNull(summary);
        // UseModelCatalogByAgentCliId is copied with a case-insensitive comparer. The catalog
        // entries are projected and materialized with ToList, so the DTO holds its own list when
        // it is sent.
        var dto = new OmniRouteStatusSummaryUpdatedDto
        {
            Settings = new OmniRouteSettingsSignalRDto
            {
                Enabled = summary.Settings.Enabled,
                EnabledManagedStartup = summary.Settings.EnabledManagedStartup,
                ApiEndpoint = summary.Settings.ApiEndpoint,
                ManagedPort = summary.Settings.ManagedPort,
                UseModelCatalogByAgentCliId = new Dictionary<string, bool>(
                    summary.Settings.UseModelCatalogByAgentCliId, StringComparer.OrdinalIgnoreCase),
                UpdatedAtUtc = summary.Settings.UpdatedAtUtc
            },
            Runtime = new OmniRouteRuntimeStatusSignalRDto
            {
                Status = summary.Runtime.Status,
                ManagedProcessId = summary.Runtime.ManagedProcessId,
                LastAttemptedAtUtc = summary.Runtime.LastAttemptedAtUtc,
                LastStartedAtUtc = summary.Runtime.LastStartedAtUtc,
                LastHealthyAtUtc = summary.Runtime.LastHealthyAtUtc,
                LastError = summary.Runtime.LastError,
                BaseUrl = summary.Runtime.BaseUrl,
                OwnsRuntime = summary.Runtime.OwnsRuntime,
                StatusMessage = summary.Runtime.StatusMessage
            },
            ModelCatalog = new OmniRouteModelCatalogStatusSignalRDto
            {
                LastAttemptedAtUtc = summary.ModelCatalog.LastAttemptedAtUtc,
                LastSuccessfulRefreshAtUtc = summary.ModelCatalog.LastSuccessfulRefreshAtUtc,
                IsStale = summary.ModelCatalog.IsStale,
                Source = summary.ModelCatalog.Source,
                LastError = summary.ModelCatalog.LastError,
                RefreshDurationMs = summary.ModelCatalog.RefreshDurationMs,
                ApiEndpoint = summary.ModelCatalog.ApiEndpoint,
                Entries = summary.ModelCatalog.Entries.Select(entry => new OmniRouteModelCatalogEntrySignalRDto
                {
                    ProviderId = entry.ProviderId,
                    ModelId = entry.ModelId,
                    QualifiedModelId = entry.QualifiedModelId,
                    OwnedBy = entry.OwnedBy
                }).ToList()
            }
        };
        // Logs the runtime status taken from the built DTO, which is the value clients receive.
        _logger.LogDebug("Broadcasting OmniRouteStatusSummaryUpdatedDto runtime status {Status}", dto.Runtime.Status);
        await _hubContext.Clients.All.OmniRouteStatusSummaryUpdated(dto);
    }

    /// <summary>
    /// Shared by the three run pushes. FinalOutcome stays null when the run has none; otherwise it
    /// is copied together with its level and experience figures. Every TextArgs map, on the run,
    /// its outcome and each step, is rebuilt case-insensitively.
    /// </summary>
    private static AdventureRunSignalRDto MapAdventureRun(AdventureRunSnapshotDto run)
    {
        return new AdventureRunSignalRDto
        {
            RunId = run.RunId,
            ProbeId = run.ProbeId,
            HeroId = run.HeroId,
            HeroName = run.HeroName,
            Status = run.Status,
            PluginId = run.PluginId,
            StyleId = run.StyleId,
            SceneId = run.SceneId,
            SceneTitleKey = run.SceneTitleKey,
            SceneSummaryKey = run.SceneSummaryKey,
            SceneDescriptionKey = run.SceneDescriptionKey,
            FallbackTitle = run.FallbackTitle,
            FallbackSummary = run.FallbackSummary,
            FallbackDescription = run.FallbackDescription,
            CostPowerM = run.CostPowerM,
            StartedAtUtc = run.StartedAtUtc,
            EndsAtUtc = run.EndsAtUtc,
            CurrentStepIndex = run.CurrentStepIndex,
            TotalSteps = run.TotalSteps,
            ScoreTotal = run.ScoreTotal,
            TextArgs = new Dictionary<string, string>(run.TextArgs, StringComparer.OrdinalIgnoreCase),
            Steps = run.Steps.Select(MapAdventureRunStep).ToList(),
            FinalOutcome = run.FinalOutcome is null ? null : new AdventureOutcomeSignalRDto
            {
                PluginId = run.FinalOutcome.PluginId,
                PlaylistId = run.FinalOutcome.PlaylistId,
                OutcomeFlavorId = run.FinalOutcome.OutcomeFlavorId,
                ResultTier = run.FinalOutcome.ResultTier,
                CompletionKey = run.FinalOutcome.CompletionKey,
                FallbackCompletion = run.FinalOutcome.FallbackCompletion,
                XpDelta = run.FinalOutcome.XpDelta,
                RequestedXpDelta = run.FinalOutcome.RequestedXpDelta,
                ScoreTotal = run.FinalOutcome.ScoreTotal,
                DurationSeconds = run.FinalOutcome.DurationSeconds,
                WasClampedToLevelFloor = run.FinalOutcome.WasClampedToLevelFloor,
                CurrentLevel = run.FinalOutcome.CurrentLevel,
                CurrentLevelStartExperience = run.FinalOutcome.CurrentLevelStartExperience,
                NextLevelExperience = run.FinalOutcome.NextLevelExperience,
                TotalExperienceAfter = run.FinalOutcome.TotalExperienceAfter,
                RemainingExperienceToNextLevel = run.FinalOutcome.RemainingExperienceToNextLevel,
                TextArgs = new Dictionary<string, string>(run.FinalOutcome.TextArgs, StringComparer.OrdinalIgnoreCase)
            }
        };
    }

    /// <summary>
    /// Maps one step, whether it goes into a run's Steps list or is the standalone Step of a step
    /// update. IsRevealed and the text keys pass through unchanged, and unrevealed steps are not
    /// filtered out here.
    /// </summary>
    private static AdventureRunStepSignalRDto MapAdventureRunStep(AdventureRunStepDto step)
    {
        return new AdventureRunStepSignalRDto
        {
            StepIndex = step.StepIndex,
            PluginId = step.PluginId,
            PlaylistId = step.PlaylistId,
            SceneId = step.SceneId,
            SituationId = step.SituationId,
            EventType = step.EventType,
            ScheduledAtUtc = step.ScheduledAtUtc,
            TitleKey = step.TitleKey,
            SummaryKey = step.SummaryKey,
            DescriptionKey = step.DescriptionKey,
            FallbackTitle = step.FallbackTitle,
            FallbackSummary = step.FallbackSummary,
            FallbackDescription = step.FallbackDescription,
            ScoreDelta = step.ScoreDelta,
            IsRevealed = step.IsRevealed,
            TextArgs = new Dictionary<string, string>(step.TextArgs, StringComparer.OrdinalIgnoreCase)
        };
    }
}

/*
 * Runs one proposal optimization by asking the AI grain for a bundle and building a summary of
 * what will be applied. Only a bundle that passed validation is persisted as an artifact and
 * handed to the caller's callback; an invalid one returns the response untouched. A failed
 * artifact write is logged and recorded as a warning, and the callback still runs. Session
 * metadata is upserted from the summary, so the callback receives the title, description, name and
 * metadata together.
 */
using Microsoft.Extensions.Logging;
using Orleans;
using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Orleans;

public sealed class ProposalOptimizationBundleWorkflowService(
    IGrainFactory grainFactory,
    ProposalOptimizationArtifactStore artifactStore,
    ILogger<ProposalOptimizationBundleWorkflowService> logger) {
    /// <summary>
    /// applyBundleAsync runs at most once, after the persistence attempt and only for valid
    /// results. Its exceptions propagate to the caller.
    /// </summary>
    public async Task<ProposalOptimizationBundleResponseDto> ExecuteAsync(
        ProposalOptimizationExecutionRequest executionRequest,
        Func<ProposalOptimizationAppliedState, Task> applyBundleAsync,
        CancellationToken cancellationToken = default) {
        var aiGrain = grainFactory.GetAIGrain();
        // A null ExecutionRoute uses the unrouted grain call. Otherwise the route is passed to the
        // grain, and its hero details are copied into the summary.
        var result = executionRequest.ExecutionRoute is null
            ? await aiGrain.OptimizeProposalBundleAsync(executionRequest.Request)
            : await aiGrain.ExecuteProposalOptimizationBundleAsync(executionRequest.Request, executionRequest.ExecutionRoute);
        var summary = BuildSummary(executionRequest, result);

        var response = new ProposalOptimizationBundleResponseDto
        {
            CorrelationId = executionRequest.CorrelationId,
            Result = result,
            Summary = summary
        };

        // This early return skips both the artifact store and the callback, so an invalid bundle
        // leaves session state unchanged.
        if (!result.Validation.IsValid) {
            return response;
        }

        try {
            summary.ArtifactPath = await artifactStore.PersistAsync(
                executionRequest.SessionId,
                executionRequest.Request,
                response,
                cancellationToken);
        } catch (Exception ex) {
            // Any exception, cancellation included, becomes a logged warning so the valid bundle
            // is still applied. ArtifactPath is not assigned on this path.
            logger.LogWarning(ex, "Failed to persist proposal optimization artifact for session {SessionId}", executionRequest.SessionId);
            summary.Diagnostics.Add(new ProposalOptimizationDiagnosticDto
            {
                Code = "bundle.artifact-write-failed",
                Severity = "warning",
                Message = "Validated bundle was applied, but artifact persistence failed."
            });
        }

        // Upsert receives the summary after the persistence attempt, so by then the summary holds
        // either the artifact path or the write-failure diagnostic.
        var metadata = ProposalOptimizationSessionMetadata.Upsert(executionRequest.ExistingMetadata, summary);
        // The title comes from the summary and may be the caller's own title. The description and
        // proposal name come straight from the parsed result.
        await applyBundleAsync(new ProposalOptimizationAppliedState(
            summary.AppliedTitle,
            result.OptimizedDescription,
            result.OptimizedProposalName,
            metadata));

        response.Summary = summary;

        return response;
    }

    /// <summary>
    /// The optimized title replaces the request title only when the request is marked default-title
    /// and the AI gave a non-blank title; otherwise the trimmed request title is kept. For example,
    /// IsDefaultTitle true with OptimizedTitle " Better " gives "Better" and
    /// "updated-default-title", while IsDefaultTitle false gives the request title and
    /// "preserved-custom-title".
    /// </summary>
    private static ProposalOptimizationBundleSummaryDto BuildSummary(
        ProposalOptimizationExecutionRequest executionRequest,
        ProposalOptimizationBundleResultDto result) {
        var optimizedTitleCandidate = string.IsNullOrWhiteSpace(result.OptimizedTitle) ? null : result.OptimizedTitle.Trim();
        var appliedTitle = executionRequest.Request.IsDefaultTitle && !string.IsNullOrWhiteSpace(optimizedTitleCandidate)
            ? optimizedTitleCandidate!
            : executionRequest.Request.Title.Trim();
        var appliedTitleMode = executionRequest.Request.IsDefaultTitle && !string.IsNullOrWhiteSpace(optimizedTitleCandidate)
            ? "updated-default-title"
            : "preserved-custom-title";

        // The fingerprint uses the applied title, so it differs between the two title modes.
        // Diagnostics are copied from the validation, so warnings added to the summary later never
        // enter result.Validation.
        var summary = new ProposalOptimizationBundleSummaryDto
        {
            RequestFingerprint = ProposalOptimizationBundleFingerprint.Compute(appliedTitle, result.OptimizedDescription),
            GeneratedAtUtc = DateTime.UtcNow,
            Source = executionRequest.Source,
            CorrelationId = executionRequest.CorrelationId,
            AppliedTitle = appliedTitle,
            AppliedProposalName = result.OptimizedProposalName,
            ProposalDraftAvailable = !string.IsNullOrWhiteSpace(result.OptimizedProposalMarkdown),
            ScenarioSettingsStatus = ResolveScenarioSettingsStatus(result, executionRequest.Request),
            AppliedTitleMode = appliedTitleMode,
            IsValid = result.Validation.IsValid,
            Diagnostics = result.Validation.Diagnostics.ToList(),
            OptimizedTitleCandidate = optimizedTitleCandidate,
            ProposalDraftPreview = BuildDraftPreview(result.OptimizedProposalMarkdown),
            ResolvedHeroId = executionRequest.ExecutionRoute?.HeroId,
            ResolvedHeroName = executionRequest.ExecutionRoute?.HeroName,
            ResolvedHeroIcon = executionRequest.ExecutionRoute?.HeroIcon,
            ResolvedHeroExecutorType = executionRequest.ExecutionRoute?.ExecutorType,
            HeroSelectionSource = executionRequest.ExecutionRoute?.SelectionSource,
            HeroRoutingStageKey = executionRequest.ExecutionRoute?.StageKey,
            HeroRoutingScriptKey = executionRequest.ExecutionRoute?.ScriptKey,
            OptimizationCessionId = executionRequest.ExecutionRoute?.CessionId
        };

        // The same blank-draft condition also produced the parser's
        // "bundle.optional-draft-missing" warning, so a missing draft appears twice under
        // different codes.
        if (!summary.ProposalDraftAvailable) {
            summary.Diagnostics.Add(new ProposalOptimizationDiagnosticDto
            {
                Code = "bundle.proposal-draft-unavailable",
                Severity = "warning",
                Message = "Optional proposal draft content is unavailable."
            });
        }

        return summary;
    }

    /// <summary>
    /// Settings returned by the AI take precedence and give "provided" with a script key or
    /// "partial" without one. Otherwise request settings give "carried-forward" or "defaulted", and
    /// no settings at all give "not-configured".
    /// </summary>
    private static string ResolveScenarioSettingsStatus(
        ProposalOptimizationBundleResultDto result,
        ProposalOptimizationBundleRequestDto request) {
        if (result.ScenarioSettings is not null) {
            return string.IsNullOrWhiteSpace(result.ScenarioSettings.ScriptKey) ? "partial" : "provided";
        }

        if (request.ScenarioSettings is not null) {
            return string.IsNullOrWhiteSpace(request.ScenarioSettings.ScriptKey) ? "defaulted" : "carried-forward";
        }

        return "not-configured";
    }

    /// <summary>
    /// Line endings are normalized to LF and the text is trimmed. Longer text is cut to 240
    /// characters, trimmed and given "...", so a preview has at most 243 characters.
    /// </summary>
    private static string? BuildDraftPreview(string? optimizedProposalMarkdown) {
        if (string.IsNullOrWhiteSpace(optimizedProposalMarkdown)) {
            return null;
        }

        var normalized = optimizedProposalMarkdown.Replace("\r\n", "\n", System.StringComparison.Ordinal).Trim();
        return normalized.Length <= 240
            ? normalized
            : normalized[..240].TrimEnd() + "...";
    }
}

/*
 * Creates a task session in stages and returns a success, failure or unknown-dispatch result.
 * First it settles the hero selection mode and any requested hero, resolves a preset request and
 * research reference summaries, and takes a local capacity lease. Inside a try block it builds the
 * runtime context, resolves the task scenario and hero, and starts the orchestration session with
 * a large metadata snapshot. It then creates the platform session with hero metadata and
 * dispatches the prompt to the per-session grain. After the lease is taken, every return passes
 * through the finally block, which releases the lease and, in authoring mode, logs telemetry about
 * the outcome.
 */
using System.Collections.Concurrent;
using System.Net.Http;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Configuration;
using TallaTia.Libs.Providers;
using CalsaBex.ClaudeHelper;
using CalsaBex.Models;
using CalsaBex.Application.Contracts.Sessions;
using CalsaBex.Application.DTOs;
using CalsaBex.Application.Contracts.Gitlab;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Orleans;
using CalsaBex.DomainServices.Contracts;
using CalsaBex.DomainServices.CoAuthorInjector;
using CalsaBex.Web.Controllers;
using Microsoft.Extensions.DependencyInjection;
using TallaTia.Libs.Skills;
using Semver;
using Volo.Abp.DependencyInjection;
using YamlDotNet.Serialization;
using YamlDotNet.Serialization.NamingConventions;
using YamlDotNet.Core;
using AspNetCoreJsonElement = System.Text.Json.JsonElement;

namespace CalsaBex.Application.Services;

public sealed partial class CalreroTaskSessionCreationService : ICalreroTaskSessionCreationService, ITransientDependency
{
    /// <summary>
    /// Each stage that can fail returns a CalreroTaskSessionCreationResult at once. The order
    /// matters: hero and preset checks run before any capacity is reserved, and the platform
    /// session must exist before the prompt is dispatched to it.
    /// </summary>
    public async Task<CalreroTaskSessionCreationResult> CreateAsync(
        CreateCalreroTaskSessionRequest request,
        CancellationToken cancellationToken,
        SessionOrigin origin = SessionOrigin.Primary,
        CalreroTaskPreDispatchGate? preDispatchGate = null,
        Guid? ownerUserId = null)
    {
        // ResolveMode turns the raw request string into a mode. IsExplicitMode records whether the
        // caller named a mode at all, which changes how the hero check below and scenario
        // resolution treat it.
        var heroSelectionMode = CalreroTaskScenarioHeroPicker.ResolveMode(request.HeroSelectionMode);
        var scenarioExplicitHeroSelectionMode = CalreroTaskScenarioHeroPicker.IsExplicitMode(request.HeroSelectionMode);
        string? scenarioSelectionRationale = null;
        // The trimmed id is kept separately because later checks use it to tell whether the caller
        // asked for a specific hero. Null or whitespace means no hero was requested.
        var requestedHeroId = request.HeroId?.Trim();

        // The early hero lookup is skipped only when the caller explicitly asked for
        // RandomEmergency. For example, mode RandomEmergency with explicit true skips it, while
        // the same mode with explicit false still resolves the hero.
        if (!(heroSelectionMode == CalreroTaskHeroSelectionMode.RandomEmergency && scenarioExplicitHeroSelectionMode)
            && !string.IsNullOrWhiteSpace(requestedHeroId))
        {
            var heroReferenceResolution = await heroReferenceResolutionService.ResolveAsync(requestedHeroId, cancellationToken);
            // A resolution error ends creation before a preset is resolved or any capacity is
            // reserved.
            if (!string.IsNullOrWhiteSpace(heroReferenceResolution.Error))
            {
                return CalreroTaskSessionCreationResult.CreateFailure(heroReferenceResolution.Error, "requested_hero_unavailable");
            }

            // On success, the mode resolved from the hero reference replaces the one parsed from
            // the request.
            heroSelectionMode = heroReferenceResolution.ResolvedMode;
        }

        // The preset step can return a complete result that replaces normal creation. Otherwise,
        // its resolved request supplies the preset, the scene context, input values and the output
        // target used in the metadata below.
        var presetResolutionResult = await ResolvePresetTaskRequestIfNeededAsync(request, cancellationToken, origin, ownerUserId);
        if (presetResolutionResult.ReplacementResult != null)
        {
            return presetResolutionResult.ReplacementResult;
        }

        var preset = presetResolutionResult.ResolvedRequest.Preset;
        var sceneRuntimeContext = presetResolutionResult.ResolvedRequest.SceneRuntimeContext;
        // Authoring mode is true only when no preset was resolved and the trimmed Source equals
        // "controller-intent", ignoring case. So " Controller-Intent " with no preset gives true,
        // and any preset gives false.
        var authoringMode = preset == null &&
            string.Equals(request.Source?.Trim(), "controller-intent", StringComparison.OrdinalIgnoreCase);

        // Research summaries are resolved before capacity is reserved, so a replacement result
        // here also returns without taking a lease.
        var researchReferenceSummaryResult = await ResolveResearchReferenceSummaryAsync(request, sceneRuntimeContext, cancellationToken);
        if (researchReferenceSummaryResult.ReplacementResult != null)
        {
            return researchReferenceSummaryResult.ReplacementResult;
        }

        var researchReferenceSummaries = researchReferenceSummaryResult.Summaries;
        // success and failureReason are declared outside the try block so the finally block can
        // report them in authoring telemetry. Each path changes them before it leaves.
        var success = false;
        var failureReason = "unknown";
        // The lease is acquired before the try block. A rejected acquisition returns directly, so
        // ReleaseAsync and the telemetry in finally never run for it.
        var capacityLease = await calreroTaskCapacityGate.TryAcquireAsync(cancellationToken);
        if (capacityLease.Rejection != null)
        {
            // A "principal_busy" rejection gets its own warning text. All other rejection codes
            // are logged as saturated capacity. In both cases the gate's own code and message are
            // returned.
            if (capacityLease.Rejection.Code == "principal_busy")
            {
                failureReason = "principal_busy";
                logger.LogWarning(
                    "Rejected Calrero task session creation because the local principal already has an active task-dispatch session: {Message}",
                    capacityLease.Rejection.Message);
                return CalreroTaskSessionCreationResult.CreateFailure(
                    capacityLease.Rejection.Message,
                    capacityLease.Rejection.Code);
            }

            failureReason = "capacity_exhausted";
            logger.LogWarning("Rejected Calrero task session creation because local capacity is saturated: {Error}", capacityLease.Rejection.Message);
            return CalreroTaskSessionCreationResult.CreateFailure(
                capacityLease.Rejection.Message,
                capacityLease.Rejection.Code);
        }

        // From here on, every return and every exception passes through the finally block, so the
        // lease acquired above is always released.
        try
        {
            // Target projects are normalized first and then rendered against the request and
            // preset. The rendered list is the one shared by the context builder, the input
            // projects and several metadata fields.
            var normalizedTargetProjects = await NormalizeTargetProjectsAsync(request, preset);
            var renderedTargetProjects = await RenderTargetProjectsAsync(request, preset, normalizedTargetProjects);
            // The context source type comes from the requirement template id. The builder supplies
            // the vault and module identity, module path, file count and inline-snapshot flag used
            // later.
            var contextResult = await sessionContextBuilder.BuildContextAsync(
                request.Prompt,
                CalreroTaskTemplateCompatibility.ResolveContextSourceType(request.UserRequirementTemplateId),
                renderedTargetProjects,
                request.GitConfigProfileId,
                request.OutputProjectType,
                request.OutputVaultId);
            // Each rendered project is copied field by field into the orchestration input-project
            // type, keeping its id, names, local path, workspace-root flag and access type.
            var inputProjects = renderedTargetProjects
                .Select(project => new CalsaBex.Orleans.CalreroOutputTargetProject
                {
                    ProjectId = project.ProjectId,
                    ProjectName = project.ProjectName,
                    DisplayName = project.DisplayName,
                    LocalPath = project.LocalPath,
                    IsWorkspaceRoot = project.IsWorkspaceRoot,
                    AccessType = project.AccessType
                })
                .ToList();
            // The runtime context carries only the vault and module identity and the input
            // projects. It is the object passed to scenario resolution and later to
            // dispatch-metadata creation.
            var context = new AutoComposeRuntimeContextMessage
            {
                VaultId = contextResult.VaultId,
                VaultName = contextResult.VaultName,
                ModuleId = contextResult.ModuleId,
                ModuleName = contextResult.ModuleName,
                ModuleProjectType = contextResult.ModuleProjectType,
                InputProjects = inputProjects
            };
            // The task-node snapshot is built from the request alone, before the scenario is
            // known.
            var taskNodeDefinitionSnapshot = BuildTaskNodeDefinitionSnapshot(request);
            var gitProfile = await ResolveGitProfileContextAsync(request.GitConfigProfileId, cancellationToken);
            var runtimeGitProfileId = request.GitConfigProfileId?.Trim() ?? string.Empty;
            // The DLC access state is read here and used only to fill the calreroDlc* entries of
            // the hero metadata.
            var dlcRuntimeState = await ResolveDlcAccessStateAsync(cancellationToken);
            // The HQ special projection supplies target repositories and working-tree scopes, but
            // only when the scenario turns out to be the special military emergency one.
            var hqSpecialProjection = await ResolveHqSpecialProjectionAsync(cancellationToken);
            // The scenario resolver gets the context and the current mode. Its effective mode
            // replaces the local one, so both metadata snapshots record the mode the scenario
            // settled on.
            var scenarioResolution = await ResolveCalreroTaskScenarioAsync(context, heroSelectionMode, scenarioExplicitHeroSelectionMode, cancellationToken);
            heroSelectionMode = scenarioResolution.EffectiveHeroSelectionMode;
            // When a hero was requested, the resolved scenario must have picked one. If no hero
            // passed the scenario's eligibility rules, creation fails with
            // "requested_hero_unavailable".
            if (!string.IsNullOrWhiteSpace(requestedHeroId))
            {
                if (string.IsNullOrWhiteSpace(scenarioResolution.SelectedHeroId))
                {
                    return CalreroTaskSessionCreationResult.CreateFailure(
                        $"Hero '{requestedHeroId}' did not pass the contextual eligibility rules for the resolved task scenario.",
                        "requested_hero_unavailable");
                }

                var selectedHeroId = scenarioResolution.SelectedHeroId!;
                var selectedHeroName = scenarioResolution.SelectedHeroName;
                // The scenario's rationale is kept in the local as well, so it stays available as
                // the fallback used in the metadata below.
                scenarioSelectionRationale = scenarioResolution.SelectionRationale;
                logger.LogInformation(
                    "Resolved explicit existing-hero request '{RequestedHeroId}' into contextual hero '{SelectedHeroId}' ({SelectedHeroName}) for scenario '{ScenarioKey}'",
                    requestedHeroId,
                    selectedHeroId,
                    selectedHeroName,
                    scenarioResolution.Scenario.Key);
            }

            // This second check applies only to RandomEmergency with a requested hero when the
            // scenario is not the special military emergency one. The hero must then belong to the
            // default random pool or to the special emergency team.
            if (heroSelectionMode == CalreroTaskHeroSelectionMode.RandomEmergency
                && !string.IsNullOrWhiteSpace(requestedHeroId)
                && !scenarioResolution.Scenario.Key.Equals(CalreroTaskScenarioKeys.SpecialMilitaryEmergency, StringComparison.OrdinalIgnoreCase))
            {
                // The hero scenario configuration grain is addressed with key 0, the same key used
                // for the other cluster-wide grains in this method.
                var heroScenarioGrain = clusterClient.GetGrain<IHeroScenarioConfigurationGrain>(0);

                // A team member matches only when the picker finds it eligible and its HeroId
                // equals the trimmed requested id, ignoring case.
                bool IsRequestedHeroInRandomPool(HeroScenarioMemberDto member)
                {
                    return CalreroTaskScenarioHeroPicker.IsEligible(member)
                        && string.Equals(member.HeroId, request.HeroId?.Trim(), StringComparison.OrdinalIgnoreCase);
                }

                // The default random pool is asked first. Only when it returns null is the special
                // emergency team scanned for the first member that matches.
                var requestedMember = await heroScenarioGrain.GetMemberAsync(CalreroTaskScenarioKeys.DefaultRandom, request.HeroId!.Trim())
                    ?? (await heroScenarioGrain.GetSpecialEmergencyTeamAsync()).Members.FirstOrDefault(IsRequestedHeroInRandomPool);
                // If no member is found in either pool, creation fails with the same
                // "requested_hero_unavailable" code used above.
                if (requestedMember == null)
                {
                    return CalreroTaskSessionCreationResult.CreateFailure(
                        $"Hero '{request.HeroId}' did not pass the contextual eligibility rules for the resolved task scenario.",
                        "requested_hero_unavailable");
                }

                var requestedHeroId2 = requestedMember.HeroId;
                // The member's HeroId stands in for its name when HeroName is null.
                var requestedHeroName = requestedMember.HeroName ?? requestedMember.HeroId;
                // This rationale is used only when the scenario itself gave none, because the
                // metadata below takes scenarioResolution.SelectionRationale first.
                scenarioSelectionRationale = $"Existing hero '{requestedHeroName}' was explicitly provided and passed the contextual eligibility rules for scenario '{scenarioResolution.Scenario.Key}'.";
                logger.LogInformation(
                    "Using explicit existing hero '{RequestedHeroId}' for scenario '{ScenarioKey}'",
                    requestedHeroId2,
                    scenarioResolution.Scenario.Key);
            }

            // The persona is the hero's name followed by a label and the hero id in full-width
            // parentheses. It uses the scenario-selected hero when the scenario produced a name,
            // and falls back to the request's name and id otherwise.
            var persona = string.IsNullOrWhiteSpace(scenarioResolution.SelectedHeroName)
                ? $"{request.HeroName.Trim()}（英雄编号 {request.HeroId.Trim()}）"
                : $"{scenarioResolution.SelectedHeroName}（英雄编号 {scenarioResolution.SelectedHeroId}）";
            var autoComposeGrain = clusterClient.GetGrain<ISessionManagerGrain>(0);
            // A null resume runtime stays null. Otherwise the clone, not the request's object,
            // goes into the session metadata.
            var initialResumeRuntime = request.ResumeRuntime == null ? null : CloneResumeRuntime(request.ResumeRuntime);
            var primaryAiProvider = ResolvePrimaryAiProvider(request);
            // Starts the orchestration session with a full metadata snapshot. For the special
            // military emergency scenario, target repositories and working-tree scopes come from
            // the HQ projection; otherwise they come from the rendered projects. A missing Sedia
            // binding falls back to the default snapshot, and a missing AI provider falls back to
            // Unknown. A blank SessionId becomes an empty SourceSessionId here, but null in the
            // hero metadata.
            var startResult = await autoComposeGrain.StartSessionAsync(
                persona,
                context,
                request.Prompt,
                null,
                new CalreroOrchestrationSessionMetadata
                {
                    TaskId = request.TaskId,
                    TaskTitle = request.TaskTitle,
                    Issue = request.Issue,
                    HeroId = scenarioResolution.SelectedHeroId,
                    HeroName = scenarioResolution.SelectedHeroName,
                    HeroAvatarUrl = scenarioResolution.SelectedHeroAvatarUrl,
                    HeroRoleLabel = scenarioResolution.SelectedHeroRoleLabel,
                    HeroDepartmentLabel = scenarioResolution.SelectedHeroDepartmentLabel,
                    HeroSelectionMode = heroSelectionMode.ToString(),
                    ScenarioTemplateVersion = scenarioResolution.Scenario.Version,
                    Scenario = scenarioResolution.Scenario.ToMetadataSnapshot(),
                    TaskProfile = scenarioResolution.Profile.ToMetadataSnapshot(),
                    ReportRequirement = scenarioResolution.ReportRequirement == null
                        ? null
                        : new CalsaBex.Orleans.CalreroOrchestrationReportMetadata
                        {
                            OrchestrationKey = scenarioResolution.ReportRequirement.OrchestrationKey,
                            DisplayName = scenarioResolution.ReportRequirement.DisplayName,
                            SourceProjectId = scenarioResolution.ReportRequirement.SourceProjectId,
                            SourceProjectName = scenarioResolution.ReportRequirement.SourceProjectName,
                            ScenarioSkillNames = scenarioResolution.ReportRequirement.ScenarioSkillNames.ToList()
                        },
                    RelatedTaskIds = scenarioResolution.RelatedTaskIds.ToList(),
                    RiskLabels = scenarioResolution.RiskLabels.ToList(),
                    RouteAssessment = MapRouteAssessmentMetadata(scenarioResolution.RouteAssessment),
                    ContractAssessment = MapContractAssessmentMetadata(scenarioResolution.ContractAssessment),
                    SelectionRationale = scenarioResolution.SelectionRationale ?? scenarioSelectionRationale,
                    TargetProjects = renderedTargetProjects
                        .Select(project => new CalsaBex.Orleans.CalreroOrchestrationTargetProjectMetadata
                        {
                            ProjectId = project.ProjectId.ToString(),
                            ProjectName = project.ProjectName,
                            DisplayName = project.DisplayName,
                            LocalPath = project.LocalPath,
                            IsWorkspaceRoot = project.IsWorkspaceRoot,
                            AccessType = project.AccessType
                        })
                        .ToList(),
                    PresetTaskId = preset?.PresetId,
                    PresetTaskVersion = preset?.Version,
                    PresetTaskName = preset?.Name,
                    PresetScene = preset?.SceneKey,
                    TaskNodeDefinitionId = preset?.PresetId,
                    TaskNodeDefinitionVersion = preset?.Version,
                    TaskNodeDefinitionSnapshot = taskNodeDefinitionSnapshot,
                    TargetRepositories = scenarioResolution.Scenario.Key.Equals(CalreroTaskScenarioKeys.SpecialMilitaryEmergency, StringComparison.OrdinalIgnoreCase)
                        ? hqSpecialProjection.TargetRepositories
                        : renderedTargetProjects
                            .Select(project => project.ToTargetRepositoryDto())
                            .ToList(),
                    WorkingTreeScopes = scenarioResolution.Scenario.Key.Equals(CalreroTaskScenarioKeys.SpecialMilitaryEmergency, StringComparison.OrdinalIgnoreCase)
                        ? hqSpecialProjection.WorkingTreeScopes
                        : renderedTargetProjects.ToWorkingTreeScopes(),
                    RenderedPromptInputValues = presetResolutionResult.ResolvedRequest.RenderedPromptInputValues,
                    ResolvedInputValues = presetResolutionResult.ResolvedRequest.ResolvedInputValues,
                    ResolvedInputReferences = presetResolutionResult.ResolvedRequest.ResolvedInputReferences,
                    OutputTarget = presetResolutionResult.ResolvedRequest.OutputTarget == null
                        ? null
                        : BuildOutputTargetRuntimeSnapshot(presetResolutionResult.ResolvedRequest.OutputTarget),
                    SediaBinding = presetResolutionResult.ResolvedRequest.SediaBinding ?? BuildDefaultSediaAISnapshot(),
                    TaskDefinitionId = preset?.PresetId,
                    TaskDefinitionVersion = preset?.Version,
                    SelectedTargets = preset?.SelectedTargets == null
                        ? null
                        : preset.SelectedTargets.Select(target => new PresetTaskTargetSelectionSnapshot(
                            target.Id,
                            target.Input,
                            target.Mode,
                            target.WorkingTreeBinding,
                            target.ContractBinding,
                            target.SelectionRule)).ToList(),
                    ResearchReference = request.ResearchReference == null
                        ? null
                        : new CalsaBex.Orleans.CalreroOrchestrationResearchReference
                        {
                            GroupId = request.ResearchReference.GroupId,
                            SessionType = request.ResearchReference.SessionType
                        },
                    ResearchReferenceSummaries = researchReferenceSummaries
                        .Select(summary => new CalsaBex.Orleans.CalreroOrchestrationResearchReferenceSummary
                        {
                            VaultId = summary.VaultId,
                            VaultName = summary.VaultName,
                            GroupId = summary.GroupId,
                            Title = summary.Title,
                            SessionType = summary.SessionType
                        })
                        .ToList(),
                    ResumeRuntime = initialResumeRuntime,
                    PrimaryAiProvider = primaryAiProvider ?? CalreroPrimaryAiProvider.Unknown,

                    // Primary session observability defaults: mark as primary execution mode
                    PresetExecutionMode = PresetExecutionModes.Primary,
                    AIProviderRole = "primary",
                    DispatchSource = PresetExecutionModes.Primary,

                    UsageLimitSeconds = request.UsageLimitSeconds,
                    ReservedExecutionWindows = capacityLease.ReservedExecutionWindows,
                    AuthoringMode = authoringMode,
                    SourceSessionId = string.IsNullOrWhiteSpace(request.SessionId)
                        ? string.Empty
                        : request.SessionId.Trim()
                },
                cancellationToken);
            // Either an error message or a missing session counts as a failed start. The session
            // object must exist because its id keys all later grains.
            if (!string.IsNullOrWhiteSpace(startResult.ErrorMessage) || startResult.Session == null)
            {
                failureReason = "platform_start_failed";
                logger.LogError("CalreroTask session start failed: {Error}", startResult.ErrorMessage);
                return CalreroTaskSessionCreationResult.CreateFailure(startResult.ErrorMessage ?? "Failed to start session", "platform_start_failed");
            }
            // This string id addresses the session, chat and attacher grains below and is the id
            // returned on success.
            var sessionId = startResult.Session.SessionId.ToString();

            // The inline snapshot bootstrap runs only when the builder asked for it, a snapshot is
            // present on the context, and neither a vault id nor a module id is set. Otherwise, a
            // positive vault file count is only logged.
            if (contextResult.InjectInlineSnapshot &&
                context.VaultSnapshot != null &&
                string.IsNullOrWhiteSpace(context.VaultId) &&
                string.IsNullOrWhiteSpace(context.ModuleId))
            {
                await sessionContextBuilder.InjectInlineSnapshotBootstrapAsync(
                    sessionId,
                    context.VaultSnapshot!,
                    cancellationToken);
            }
            else if (contextResult.VaultFilesCount > 0)
            {
                logger.LogInformation("Context files injected into sandbox: {VaultFilesCount} file(s)", contextResult.VaultFilesCount);
            }

            // An explicit request value wins, and `== true` reduces the nullable flag to a plain
            // bool. When the request leaves it null, the active provider in the global Claude
            // settings decides, and the default is true if there is no provider or its flag is
            // null.
            bool coAuthorEnabled;
            if (request.CoAuthorEnabled != null)
            {
                coAuthorEnabled = request.CoAuthorEnabled == true;
                logger.LogInformation("CoAuthorEnabled resolved from request: {CoAuthorEnabled}", coAuthorEnabled);
            }
            else
            {
                var globalSettingsGrain = clusterClient.GetGrain<IGlobalSettingsGrain>(0);
                var claudeSettings = await globalSettingsGrain.GetClaudeSettingsAsync();
                var aiProvider = claudeSettings.ResolveActiveProvider();
                coAuthorEnabled = aiProvider?.CoAuthorEnabled ?? true;
                logger.LogInformation("CoAuthorEnabled resolved from global settings (fallback): {CoAuthorEnabled}", coAuthorEnabled);
            }

            // The session id is registered with the local session manager once the orchestration
            // session exists and before the platform session is created.
            sessionManager.Register(sessionId);

            // The resolver combines the enabled flag, the request's co-author name, AI flag and
            // email, and the persona. Its result decides both the tags and the warnings written
            // into the hero metadata below.
            var coAuthorResolution = coAuthorInjector.Resolve(
                coAuthorEnabled,
                request.CoAuthorName,
                request.CoAuthorIsAI,
                request.CoAuthorEmail,
                persona);
            var coAuthorTags = coAuthorResolution.CoAuthorTags;

            // The drain gate counts this session as accepted once the orchestration session has
            // started. When a pre-dispatch gate was supplied, its dispatch barrier is bound to the
            // drain gate before the prompt is dispatched.
            drainGate.RecordAccepted();
            if (preDispatchGate != null)
            {
                drainGate.BindCommittedDispatch(preDispatchGate.DispatchBarrier);
            }

            // The hero metadata repeats much of the orchestration snapshot under calrero* keys and
            // adds the DLC state and previous hero id. Local capacity details are included only
            // when the lease holds a reservation, and a blank source session id is stored as null.
            var heroMetadata = new Dictionary<string, object?>
            {
                ["isCalreroTaskSession"] = true,
                ["calreroHeroId"] = scenarioResolution.SelectedHeroId,
                ["calreroHeroName"] = scenarioResolution.SelectedHeroName,
                ["calreroHeroSelectionMode"] = heroSelectionMode.ToString(),
                ["calreroScenarioKey"] = scenarioResolution.Scenario.Key,
                ["calreroScenarioVersion"] = scenarioResolution.Scenario.Version,
                ["calreroTaskProfileKey"] = scenarioResolution.Profile.Key,
                ["calreroTaskName"] = request.TaskTitle,
                ["calreroIssue"] = request.Issue,
                ["calreroSelectionRationale"] = scenarioResolution.SelectionRationale ?? scenarioSelectionRationale,
                ["calreroRouteAssessment"] = scenarioResolution.RouteAssessment,
                ["calreroContractAssessment"] = scenarioResolution.ContractAssessment,
                ["calreroDlcWorkflowState"] = dlcRuntimeState.Document.WorkflowState,
                ["calreroDlcContainerStatus"] = dlcRuntimeState.Document.RuntimeTopology.ContainerStatus,
                ["calreroDlcUsabilityStatus"] = dlcRuntimeState.Document.RuntimeTopology.UsabilityStatus,
                ["calreroDlcGatewayAvailable"] = dlcRuntimeState.Document.GatewayAvailability,
                ["calreroDlcDrawflowAvailable"] = dlcRuntimeState.Document.Confirmation.DrawflowReady,
                ["calreroDlcMissingContext"] = dlcRuntimeState.Document.MissingContextReason,
                ["calreroDlcAppliedAccessEnvironmentKeys"] = dlcRuntimeState.Document.AppliedAccessEnvironmentKeys.ToArray(),
                ["calreroPreviousHeroId"] = request.PreviousHeroId,
                ["calreroRelatedTaskIds"] = scenarioResolution.RelatedTaskIds.ToArray(),
                ["calreroRiskLabels"] = scenarioResolution.RiskLabels.ToArray(),
                ["calreroPresetTaskId"] = preset?.PresetId,
                ["calreroPresetTaskVersion"] = preset?.Version,
                ["calreroPresetTaskName"] = preset?.Name,
                ["calreroPresetScene"] = preset?.SceneKey,
                ["calreroTaskNodeDefinitionId"] = preset?.PresetId,
                ["calreroTaskNodeDefinitionVersion"] = preset?.Version,
                ["calreroResolvedInputValues"] = presetResolutionResult.ResolvedRequest.ResolvedInputValues,
                ["calreroResolvedInputReferences"] = presetResolutionResult.ResolvedRequest.ResolvedInputReferences,
                ["calreroOutputTarget"] = presetResolutionResult.ResolvedRequest.OutputTarget == null
                    ? null
                    : BuildOutputTargetRuntimeSnapshot(presetResolutionResult.ResolvedRequest.OutputTarget),
                ["calreroSedaBinding"] = presetResolutionResult.ResolvedRequest.SediaBinding ?? BuildDefaultSediaAISnapshot(),
                ["calreroLocalCapacity"] = capacityLease.HasReservation ? new Dictionary<string, object?>
                {
                    ["gateKind"] = capacityLease.GateKind,
                    ["runtimeFingerprint"] = capacityLease.RuntimeFingerprint,
                    ["limit"] = capacityLease.Limit,
                    ["activeCountAtAcquire"] = capacityLease.ActiveCountAtAcquire,
                    ["reservedExecutionWindows"] = capacityLease.ReservedExecutionWindows
                } : null,
                ["calreroIsAuthoringMode"] = authoringMode,
                ["calreroSourceSessionId"] = string.IsNullOrWhiteSpace(request.SessionId) ? null : request.SessionId.Trim()
            };

            // The co-authors key is always written, as the resolved tags or as an empty array.
            // Warnings are added only when co-authoring was suppressed and at least one warning
            // exists.
            if (coAuthorResolution.Applied)
            {
                heroMetadata[AgentContextExtensionKeys.CoAuthors] = coAuthorTags;
            }
            else
            {
                heroMetadata[AgentContextExtensionKeys.CoAuthors] = Array.Empty<string>();
                if (coAuthorResolution.Suppressed && coAuthorResolution.Warnings.Count > 0)
                {
                    heroMetadata["calreroCoAuthorWarnings"] = coAuthorResolution.Warnings;
                }
            }

            // A usage limit of zero or less leaves the key out entirely.
            if (request.UsageLimitSeconds > 0)
            {
                heroMetadata["taskUsageLimitSeconds"] = request.UsageLimitSeconds;
            }

            var sessionGrain = clusterClient.GetGrain<ISessionGrain>(sessionId);
            // A missing provider type does not stop creation. With an owner id it only logs that
            // the AI result-category summary will be skipped.
            var acceptanceSummaryProviderType = ResolveCalreroAcceptanceSummaryProviderType(request, ownerUserId);
            if (ownerUserId.HasValue && acceptanceSummaryProviderType is null)
            {
                logger.LogWarning(
                    "CalreroTask session {SessionId} uses owner-scoped DLC {OwnerUserId}, but no owner-scoped DLC provider is declared. AI result-category summary will be skipped.",
                    sessionId,
                    ownerUserId.Value);
            }

            // The vault and module ids are passed twice, in two argument positions. The whole hero
            // metadata dictionary is nested under a single "heroMetadata" key.
            var createResult = await sessionGrain.CreateSessionAsync(
                context.VaultId,
                context.ModuleId,
                contextResult.ModulePath,
                request.Prompt,
                context.VaultId,
                context.ModuleId,
                persona,
                origin,
                new Dictionary<string, object?>
                {
                    ["heroMetadata"] = heroMetadata,
                },
                acceptanceSummaryProviderType,
                ownerUserId);
            // As with the start call, an error message or a null session is treated as failure.
            // The orchestration session started above is not removed on this path.
            if (!string.IsNullOrWhiteSpace(createResult.ErrorMessage) || createResult.Session == null)
            {
                failureReason = "platform_session_create_failed";
                logger.LogError("CalreroTask platform session creation failed: {Error}", createResult.ErrorMessage);
                return CalreroTaskSessionCreationResult.CreateFailure(createResult.ErrorMessage ?? "Failed to create platform session", "platform_session_create_failed");
            }
            // Best-effort: attach failures are logged and swallowed.
            try
            {
                // Image refs are attached under the workflow key derived from the requirement
                // template, before the prompt is dispatched.
                await AttachPreStagedImageRefsAsync(request, CalreroTaskTemplateCompatibility.ResolveWorkflowKey(request.UserRequirementTemplateId), cancellationToken);
            }
            catch (Exception attachEx)
            {
                logger.LogWarning(
                    attachEx,
                    "CalreroTask pipeline-image staging attach failed; prompt-post secondaries may be missing for intentId={IntentId}",
                    request.PipelineImageIntentId);
            }

            // heroAssetSessionId is not assigned anywhere in this method, so both attachers after
            // dispatch receive null for it.
            Domain.Session? heroAssetSessionId = null;
            var heroAssetHeroId = scenarioResolution.SelectedHeroId;
            var heroAssetHeroName = scenarioResolution.SelectedHeroName;

            // The dispatch metadata is built from the same runtime context that was passed to
            // scenario resolution and session start.
            var dispatchMetadata = CreateDispatchMetadata(context);
            // When a pre-dispatch gate is present, dispatch waits for its current barrier. A
            // cancelled wait throws into the catch below.
            if (preDispatchGate != null)
            {
                await preDispatchGate.WaitForCurrentBarrierAsync(cancellationToken);
            }

            // The chat is sent to the per-session grain, together with the provider manager's
            // current mode and endpoint URL and a token from the MCP token provider.
            var dispatchResult = await clusterClient.GetGrain<IPCodeWebGrain>(sessionId).ChatAsync(
                sessionId,
                request.Prompt,
                null,
                providerManager.GetMode().ToString(),
                providerManager.GetEndpointUrl(),
                mcpTokenProvider.GetToken(),
                dispatchMetadata);
            // A Rejected disposition means the grain refused the dispatch before persisting it.
            // The rejection code becomes the failure reason, with "platform_dispatch_failed" used
            // when no rejection object came back. The rejection itself is passed on only when
            // present.
            if (dispatchResult.Disposition == CalreroTaskDispatchDisposition.Rejected)
            {
                var rejection = dispatchResult.Rejection;
                var reason = rejection?.Code ?? "platform_dispatch_failed";
                logger.LogWarning(
                    "CalreroTask platform dispatch was rejected before persistence. Reason: {Reason}, Error: {Error}",
                    reason,
                    rejection?.Message ?? "Grain rejected dispatch before persistence.");
                return CalreroTaskSessionCreationResult.CreateFailure(
                    rejection?.Message ?? "Grain rejected dispatch before persistence.",
                    reason,
                    rejection == null
                        ? null
                        : new CalreroTaskPreDispatchRejection(rejection.Code, rejection.Message));
            }
            // Any disposition other than Committed or Rejected is reported as an unknown outcome,
            // with the grain's exception attached, rather than as a failure.
            if (dispatchResult.Disposition != CalreroTaskDispatchDisposition.Committed)
            {
                failureReason = "platform_dispatch_outcome_unknown";
                var message = dispatchResult.FailureMessage ?? "Orleans dispatch outcome is unknown before persistence commit confirmation.";
                logger.LogWarning(
                    dispatchResult.Exception,
                    "CalreroTask platform dispatch failed without a confirmed commit. SessionId: {SessionId}",
                    sessionId);
                return CalreroTaskSessionCreationResult.CreateUnknownDispatchOutcome(
                    message,
                    dispatchResult.Exception);
            }

            // Fire-and-forget post-dispatch staging execution.
            if (!string.IsNullOrWhiteSpace(request.PipelineImageIntentId)
                && PipelineImageIntentId.TryParse(request.PipelineImageIntentId!, out var parsedIntentId))
            {
                // The staging run is started only when the request's intent id is non-blank and
                // parses. An unparsable id silently skips it.
                pipelineImageStagingExecutionScheduler.KickOff(parsedIntentId);
            }

            // The attachers are awaited after the commit. An exception that escapes them reaches
            // the catch below, which reports failure even though the dispatch has already
            // committed.
            await HeroAssetSessionAttacher.TryAttachAsync(
                clusterClient,
                sessionId,
                CalreroTaskTemplateCompatibility.ResolveWorkflowKey(request.UserRequirementTemplateId),
                heroAssetHeroId,
                heroAssetHeroName,
                heroAssetSessionId,
                logger,
                cancellationToken);

            // The acceptance-evidence attacher also receives the context builder, the agent
            // runtime manager and the raw template id, in addition to the values given to the
            // previous attacher.
            await HeroAssetAcceptanceEvidenceAttacher.TryAttachAsync(
                clusterClient,
                sessionId,
                CalreroTaskTemplateCompatibility.ResolveWorkflowKey(request.UserRequirementTemplateId),
                heroAssetHeroId,
                heroAssetHeroName,
                heroAssetSessionId,
                logger,
                sessionContextBuilder,
                agentrtManager,
                request.UserRequirementTemplateId,
                cancellationToken);

            // These two assignments are the only place success becomes true, so the finally block
            // reports success only after both attachers have returned.
            failureReason = "none";
            success = true;
            return CalreroTaskSessionCreationResult.CreateSuccess(sessionId);
        }
        catch (Exception ex)
        {
            // Every exception thrown inside the try block is mapped to a generic failure with
            // reason "unknown_exception", including cancellation.
            failureReason = "unknown_exception";
            logger.LogError(ex, "Failed to process CalreroTask event request");
            return CalreroTaskSessionCreationResult.CreateFailure("Failed to process request", failureReason);
        }
        finally
        {
            // The lease acquired before the try block is released here on every path out of it,
            // using the caller's cancellation token.
            await calreroTaskCapacityGate.ReleaseAsync(capacityLease, cancellationToken);
            // Telemetry is logged only for authoring-mode sessions. It records the provider, the
            // fixed primary role and dispatch source, and the success flag and failure reason at
            // the moment of exit.
            if (authoringMode)
            {
                logger.LogInformation(
                    "CalreroTask AuthorFlow session creation telemetry recorded. provider={Provider}, role={Role}, dispatchSource={DispatchSource}, success={Success}, failureReason={FailureReason}",
                    ResolvePrimaryAiProvider(request),
                    "primary",
                    PresetExecutionModes.Primary,
                    success,
                    failureReason);
            }
        }
    }
}

/*
 * Turns a create-session request into either a plain chat or a queued CalreroTask session for one
 * project. It validates and normalizes the request in place, resolves any preset task, and asks
 * the project's session-manager grain for the repository, vault and working-directory context. It
 * then picks the hero scenario and, for auto-compose commit prompts, the Git profile, branch,
 * co-author and push settings. These values fill a variable dictionary used to render the prompt
 * and a metadata dictionary stored on the session. The session is then created, an optional
 * pre-dispatch gate may archive it, and otherwise the rendered first message is sent or queued.
 */
using System.Text.Json;
using Microsoft.Extensions.Logging;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Application.Contracts.Sessions;
using CalsaBex.DomainServices;
using static CalsaBex.DomainServices.CoAuthorInjector;
using CalsaBex.Models;
using CalsaBex.Orleans;
using CalsaBex.Web.Controllers;
using Volo.Abp;
using Volo.Abp.DependencyInjection;

namespace CalsaBex.Application.Services;

public sealed partial class CalreroTaskSessionCreationService : ICalreroTaskSessionCreationService, ITransientDependency
{
    /// <summary>
    /// Validates the request, resolves the preset, vault, repository, hero and git options, renders
    /// the prompt, and then creates a session. The normal-session preset only gets a plain chat
    /// with its first message sent. Every other request gets a CalreroTask session whose initial
    /// message is queued. Validation problems are returned as failure results rather than thrown,
    /// but the request object itself is modified in place as values are resolved.
    /// </summary>
    public async Task<CalreroTaskSessionCreationResult> CreateAsync(
        CreateCalreroTaskSessionRequest request,
        Guid? ownerUserId = null,
        SessionOrigin? origin = null,
        CancellationToken cancellationToken = default,
        CalreroTaskPreDispatchGate? preDispatchGate = null)
    {
        // Cheap field checks run first, before any grain or resolver call, so a malformed request
        // costs no I/O.
        if (string.IsNullOrWhiteSpace(request.Title))
        {
            return BuildCalreroTaskFailure("Title is required");
        }

        if (request.ProjectId == Guid.Empty)
        {
            return BuildCalreroTaskFailure("ProjectId is required");
        }

        // A prompt id is only optional when a preset task id is given, because the preset supplies
        // the effective prompt id later.
        if (string.IsNullOrWhiteSpace(request.PromptId) && string.IsNullOrWhiteSpace(request.PresetTaskId))
        {
            return BuildCalreroTaskFailure("PromptId is required when PresetTaskId is not provided");
        }

        // The parsed mode is kept in heroSelectionMode and used later by
        // ResolveCalreroTaskScenarioAsync; an absent mode is accepted, and only an unparseable
        // value is rejected.
        if (!CalreroTaskHeroSelector.TryParseMode(request.HeroSelectionMode, out var heroSelectionMode))
        {
            return BuildCalreroTaskFailure(
                "HeroSelectionMode must be 'first' or 'random' when provided");
        }

        // Resolve a hero reference given as a name into its heroId before any downstream branching.
        var heroReferenceResolution = await _heroReferenceResolver.ResolveAsync(request.HeroId, request.HeroName);
        if (heroReferenceResolution.IsFailure)
        {
            return BuildCalreroTaskFailure(heroReferenceResolution.Error!);
        }

        // Only a Resolved status replaces HeroId; any other non-failure status leaves the caller's
        // HeroId as it was.
        if (heroReferenceResolution.Status == HeroReferenceStatus.Resolved)
        {
            request.HeroId = heroReferenceResolution.HeroId;
        }

        // All later branches read these normalized values from the request object, so this block
        // must run before any comparison or lookup that uses them.
        request.RepositoryPath = NormalizeRepositoryPath(request.RepositoryPath);
        request.VaultId = NormalizeOptionalText(request.VaultId);
        request.OutputVaultId = NormalizeOptionalText(request.OutputVaultId);
        request.EditableVaultIds = NormalizeVaultIdList(request.EditableVaultIds);
        // Editable vaults are appended to the reference list before normalization, so an id given
        // only as editable also counts as a reference. For example, reference ["a"] plus editable
        // ["b"] is normalized from ["a", "b"].
        request.ReferenceVaultIds = NormalizeVaultIdList((request.ReferenceVaultIds ?? new List<string>())
            .Concat(request.EditableVaultIds ?? new List<string>()));
        request.ResearchDirection = NormalizeOptionalText(request.ResearchDirection);
        request.PresetTaskId = NormalizeOptionalText(request.PresetTaskId);
        request.PresetTaskLocale = NormalizeOptionalText(request.PresetTaskLocale);
        request.RepositoryUrls = NormalizeResearchRepositoryUrls(request.RepositoryUrls);
        // Computed after normalization, so a preset id made only of whitespace counts as no
        // preset.
        var hasAnyPresetTask = !string.IsNullOrWhiteSpace(request.PresetTaskId);

        // Research can only be requested through the preset path; a bare research prompt id
        // without a preset is turned away with a pointer to the preset id.
        if (!hasAnyPresetTask && request.PromptId is not null &&
            IsResearchInvestigationPrompt(request.PromptId))
        {
            return BuildCalreroTaskFailure(
                "Legacy research promptId requests are no longer supported. Submit presetTaskId 'research-investigation' instead.",
                targetType: request.TargetType,
                vaultId: request.VaultId,
                outputVaultId: request.OutputVaultId);
        }

        // The output vault wins over the plain vault id, both for choosing the target type and for
        // the context command sent to the grain.
        var requestedVaultId = request.OutputVaultId ?? request.VaultId;
        var normalizedTargetType = NormalizeTargetType(request.TargetType, requestedVaultId);
        request.TargetType = normalizedTargetType;
        // A vault target drops the repository path, so the grain prepares the context from the
        // vault and not from a repository.
        if (string.Equals(normalizedTargetType, "vault", StringComparison.Ordinal))
        {
            request.RepositoryPath = null;
        }

        ResolvedPresetTaskRequest? resolvedPresetTask = null;
        if (hasAnyPresetTask)
        {
            // The preset result either carries a ready failure result or a resolved request; a
            // failure is returned as is.
            var resolvedPresetTaskResult = await TryResolvePresetTaskRequestAsync(
                request,
                normalizedTargetType,
                request.OutputVaultId,
                cancellationToken);
            if (resolvedPresetTaskResult.Failure is not null)
            {
                return resolvedPresetTaskResult.Failure;
            }

            resolvedPresetTask = resolvedPresetTaskResult.PresetTaskRequest!;
            // The preset's effective prompt id and script key overwrite whatever the caller sent,
            // so later prompt detection and rendering follow the preset.
            request.PromptId = resolvedPresetTask.EffectivePromptId;
            request.ScriptKey = resolvedPresetTask.Definition.ScriptKey;
        }

        // Both flags compare the resolved preset definition id ignoring case; with no preset the
        // id is null and both flags are false.
        var isResearchInvestigationPrompt = string.Equals(
            resolvedPresetTask?.Definition.Id,
            ResearchInvestigationPresetTaskId,
            StringComparison.OrdinalIgnoreCase);
        var isNormalSessionPrompt = string.Equals(
            resolvedPresetTask?.Definition.Id,
            NormalSessionPresetTaskId,
            StringComparison.OrdinalIgnoreCase);

        if (isResearchInvestigationPrompt)
        {
            // Research needs a vault target and an explicit output vault id; a vault target chosen
            // only through VaultId does not satisfy this check.
            if (!string.Equals(normalizedTargetType, "vault", StringComparison.Ordinal) ||
                string.IsNullOrWhiteSpace(request.OutputVaultId))
            {
                return BuildCalreroTaskFailure(
                    "Research requests require a selected CodeRef vault target.",
                    targetType: normalizedTargetType,
                    vaultId: request.VaultId,
                    outputVaultId: request.OutputVaultId);
            }

            if (string.IsNullOrWhiteSpace(request.ResearchDirection))
            {
                return BuildCalreroTaskFailure(
                    "ResearchDirection is required for research-investigation.",
                    targetType: normalizedTargetType,
                    vaultId: request.VaultId,
                    outputVaultId: request.OutputVaultId);
            }

            // Every invalid URL is collected and listed in one message, so the caller can correct
            // all of them at once.
            var invalidRepositoryUrls = CollectInvalidResearchRepositoryUrls(request.RepositoryUrls);
            if (invalidRepositoryUrls.Count > 0)
            {
                return BuildCalreroTaskFailure(
                    $"Research repository URLs must be absolute http/https URLs. Invalid entries: {string.Join(", ", invalidRepositoryUrls)}",
                    targetType: normalizedTargetType,
                    vaultId: request.VaultId,
                    outputVaultId: request.OutputVaultId,
                    referenceVaultIds: request.ReferenceVaultIds);
            }
        }

        var projectId = ProjectId.New(request.ProjectId);

        List<NormalizedTargetProject> normalizedTargetProjects;
        List<RenderedTargetProject> renderedTargetProjects;
        try
        {
            // Target projects are normalized and then rendered; either step signals a bad request
            // by throwing SessionCreationRequestException, which is turned into a failure result
            // below.
            normalizedTargetProjects = await NormalizeTargetProjectsAsync(request.ProjectId, request.TargetProjects);
            renderedTargetProjects = await ResolveRenderedTargetProjectsAsync(normalizedTargetProjects);
        }
        catch (SessionCreationRequestException ex)
        {
            // The positional form reports the target type, vault ids and the first requested
            // target project's id, which is not necessarily the one that failed.
            return BuildCalreroTaskFailure(
                ex.Message,
                null,
                null,
                null,
                null,
                null,
                normalizedTargetType,
                request.VaultId,
                request.OutputVaultId,
                null,
                request.TargetProjects?.FirstOrDefault()?.ProjectId.ToString());
        }

        // One session-manager grain per project id handles both context preparation and session
        // creation later on.
        var sessionManagerGrain = _grainFactory.GetSessionManagerGrain(projectId);

        // Prepare + validate CalreroTask context through SessionManagerGrain.
        CalreroTaskContextResult calreroTaskContext;
        try
        {
            calreroTaskContext = await sessionManagerGrain.PrepareCalreroTaskContextAsync(
                new CalreroTaskContextCommand
                {
                    ProjectId = projectId,
                    RepositoryPath = request.RepositoryPath,
                    ProjectIds = request.ProjectIds?.Select(ProjectId.New).ToList(),
                    TargetType = normalizedTargetType,
                    VaultId = requestedVaultId
                });
        }
        catch (BusinessException ex) when (ex.Code == "PCode.Project.NotFound")
        {
            return BuildCalreroTaskNotFound($"Project with ID {request.ProjectId} not found");
        }
        catch (BusinessException ex)
        {
            return BuildCalreroTaskFailure(
                ex.Message,
                repositoryPath: request.RepositoryPath,
                targetType: normalizedTargetType,
                vaultId: request.VaultId,
                outputVaultId: request.OutputVaultId,
                referenceVaultIds: request.ReferenceVaultIds);
        }

        var promptId = request.PromptId;
        // For auto-compose commit prompts the request message is parsed as runtime context (Git
        // profile, co-author and pull-rebase options) and not used as prompt text.
        var isAutoComposeCommitPrompt = AutoComposeCommitPrompt.IsAutoComposeCommitPromptId(promptId);
        var targetBranchMode = NormalizeTargetBranchMode(request.TargetBranchMode);
        var autoComposeRuntimeContext = isAutoComposeCommitPrompt
            ? TryParseAutoComposeRuntimeContext(request.Message)
            : null;
        var explicitGitProfile = autoComposeRuntimeContext?.GitProfile;
        var gitProfile = explicitGitProfile;
        // The source records where the profile came from: the request's runtime context, or the
        // saved default resolved just below.
        var gitProfileSource = gitProfile is null ? null : GitProfileSourceRequest;
        if (isAutoComposeCommitPrompt && gitProfile is null)
        {
            var defaultGitProfile = await _defaultGitProfileResolver.ResolveAsync(cancellationToken);
            if (defaultGitProfile is null)
            {
                // A missing default profile returns a dedicated error code, so the caller can tell
                // this case apart from other validation failures.
                return CalreroTaskSessionCreationResult.Failed(new Dictionary<string, object?>
                {
                    ["error"] = "No Git profile is saved. Create a Git profile in the Git settings tab, then try again.",
                    ["code"] = NoDefaultGitProfileCode
                });
            }

            gitProfile = new AutoComposeGitProfileContext
            {
                Id = defaultGitProfile.Id,
                Name = defaultGitProfile.Name,
                Email = defaultGitProfile.Email
            };
            gitProfileSource = GitProfileSourceDefault;
        }

        // The add-on access state is looked up only when an explicit co-authored-by preference is
        // present; otherwise it stays null and the access check later defaults to active.
        var dlcAccessState = isAutoComposeCommitPrompt && autoComposeRuntimeContext?.CoAuthoredBy is not null
            ? await GetTurboEngineAccessStateAsync(cancellationToken)
            : null;

        var pullRebaseBeforePush = false;
        var requestedPullRebaseBeforePush = false;
        // Scenario resolution chooses the hero, executor type, script key and selection source
        // from the request and the parsed hero selection mode; an error string means no usable
        // scenario.
        var calreroTaskScenario = await ResolveCalreroTaskScenarioAsync(request, heroSelectionMode);
        if (!string.IsNullOrWhiteSpace(calreroTaskScenario.Error))
        {
            return BuildCalreroTaskFailure(
                calreroTaskScenario.Error!,
                repositoryPath: calreroTaskContext.ResolvedRepositoryPath ?? request.RepositoryPath,
                workingDirectory: calreroTaskContext.WorkingDirectory,
                scriptKey: calreroTaskScenario.ScriptKey,
                targetType: normalizedTargetType,
                vaultId: request.VaultId,
                outputVaultId: request.OutputVaultId,
                referenceVaultIds: request.ReferenceVaultIds);
        }

        var referenceVaults = new List<ResearchReferenceVaultSummary>();
        if (isResearchInvestigationPrompt)
        {
            // The CodeRef check uses the output vault type when the grain returned one and falls
            // back to the plain vault type.
            if (!IsCodeRefVaultType(calreroTaskContext.OutputVaultType ?? calreroTaskContext.VaultType))
            {
                return BuildCalreroTaskFailure(
                    "Research requests require the selected vault to be a CodeRef vault.",
                    repositoryPath: calreroTaskContext.ResolvedRepositoryPath ?? request.RepositoryPath,
                    workingDirectory: calreroTaskContext.WorkingDirectory,
                    scriptKey: calreroTaskScenario.ScriptKey,
                    targetType: normalizedTargetType,
                    vaultId: request.VaultId,
                    outputVaultId: request.OutputVaultId,
                    referenceVaultIds: request.ReferenceVaultIds);
            }
        }

        // Reference vaults are resolved for every preset request, research included, and stay an
        // empty list for requests without a preset.
        if (isResearchInvestigationPrompt || resolvedPresetTask is not null)
        {
            var referenceResolutionResult = await TryResolveResearchReferenceVaultsAsync(
                request.ReferenceVaultIds,
                request.EditableVaultIds,
                normalizedTargetType,
                request.OutputVaultId);
            if (referenceResolutionResult.FailureResult is not null)
            {
                return referenceResolutionResult.FailureResult;
            }

            referenceVaults = referenceResolutionResult.ResolvedReferenceVaults!;
        }

        // The log runs before the no-executable-hero check, so a rejected request still records
        // which prompt and target it was resolving.
        _logger.LogInformation(
            "CalreroTask executor resolution for prompt {PromptId}. ResolvedExecutor={ResolvedExecutor}, ScriptKey={ScriptKey}, Source={Source}, HeroId={HeroId}, Hero={HeroName}, TargetType={TargetType}, RepositoryPath={RepositoryPath}, WorkingDirectory={WorkingDirectory}",
            promptId,
            calreroTaskScenario.ExecutorType?.ToString() ?? "no-executable-hero",
            calreroTaskScenario.ScriptKey,
            calreroTaskScenario.Source,
            calreroTaskScenario.HeroId ?? "(none)",
            calreroTaskScenario.HeroName ?? "(none)",
            normalizedTargetType,
            calreroTaskContext.ResolvedRepositoryPath ?? request.RepositoryPath ?? "(project-root)",
            calreroTaskContext.WorkingDirectory);

        // A selection source of no-executable-hero becomes a failure whose error text is that same
        // marker string.
        if (string.Equals(calreroTaskScenario.Source, "no-executable-hero", StringComparison.Ordinal))
        {
            return BuildCalreroTaskFailure(
                "no-executable-hero",
                repositoryPath: calreroTaskContext.ResolvedRepositoryPath ?? request.RepositoryPath,
                workingDirectory: calreroTaskContext.WorkingDirectory,
                scriptKey: calreroTaskScenario.ScriptKey,
                targetType: normalizedTargetType,
                vaultId: request.VaultId,
                outputVaultId: request.OutputVaultId,
                referenceVaultIds: request.ReferenceVaultIds);
        }

        // Output-vault fields returned by the context take precedence over plain vault fields; the
        // vault path falls back to the working directory when no output vault path is returned.
        var workingDirectory = calreroTaskContext.WorkingDirectory;
        var resolvedRepositoryPath = calreroTaskContext.ResolvedRepositoryPath ?? request.RepositoryPath;
        var resolvedVaultId = calreroTaskContext.OutputVaultId ?? calreroTaskContext.VaultId;
        var resolvedVaultName = calreroTaskContext.OutputVaultName ?? calreroTaskContext.VaultName;
        var resolvedVaultType = calreroTaskContext.OutputVaultType ?? calreroTaskContext.VaultType;
        var resolvedVaultPath = calreroTaskContext.OutputVaultPath ?? calreroTaskContext.WorkingDirectory;
        // Only a repository target whose resolved path counts as the main repository triggers the
        // detached-branch push check further down.
        var isMainRepositoryTarget = string.Equals(normalizedTargetType, "repository", StringComparison.Ordinal) &&
            IsMainRepositoryPath(resolvedRepositoryPath);
        // Signed-off-by stays enabled for prompts that are not auto compose; for auto compose it
        // is read from the runtime context with true as the default.
        var canUseAutoComposeSignedOffByTrailer = true;
        CoAuthorInjector.CoAuthorResolution? coAuthorResolution = null;
        if (isAutoComposeCommitPrompt)
        {
            canUseAutoComposeSignedOffByTrailer = ResolveSignedOffByEnabled(autoComposeRuntimeContext, defaultValue: true);
            // A null access state (no explicit co-author preference) counts as active, so it never
            // downgrades anything.
            var dlcActive = dlcAccessState?.IsActive ?? true;
            // The requested value needs NeedPush, and an explicit request flag overrides the
            // runtime context. For example, NeedPush true, request flag null and context Enabled
            // true gives true; a request flag of false gives false whatever the context says.
            requestedPullRebaseBeforePush =
                request.NeedPush &&
                (request.PullRebaseBeforePush ?? autoComposeRuntimeContext?.PullRebaseBeforePush?.Enabled == true);

            // The effective value is computed separately from the requested one, and both are
            // later exposed as template variables and metadata.
            pullRebaseBeforePush = ResolvePullRebaseBeforePush(
                request,
                autoComposeRuntimeContext,
                targetBranchMode);

            // This only logs the downgrade; the downgrade itself comes from passing dlcActive to
            // the co-author resolution below.
            if (!dlcActive)
            {
                if (autoComposeRuntimeContext?.CoAuthoredBy is not null)
                {
                    _logger.LogInformation(
                        "Downgrading auto compose co-authored-by preference to default because DLC {DlcId} is {Status}.",
                        dlcAccessState?.DlcId,
                        dlcAccessState?.Status);
                }
            }

            // An ArgumentException from co-author resolution is reported with its own code and not
            // as a generic failure.
            try
            {
                coAuthorResolution = await ResolveCoAuthoredByPreferenceAsync(
                    workingDirectory,
                    autoComposeRuntimeContext,
                    dlcActive);
            }
            catch (ArgumentException ex)
            {
                return CalreroTaskSessionCreationResult.Failed(new Dictionary<string, object?>
                {
                    ["error"] = ex.Message,
                    ["code"] = "invalid-co-authored-by"
                });
            }

            // A null mode means the value was not recognized; it is rejected only for auto-compose
            // prompts, so other prompts ignore an unsupported branch mode.
            if (targetBranchMode is null)
            {
                return BuildCalreroTaskFailure(
                    $"Unsupported targetBranchMode '{request.TargetBranchMode}'. Supported values: {AutoComposeTargetBranchModeCurrent}, {AutoComposeTargetBranchModeNewCustom}, {AutoComposeTargetBranchModeAiGeneratedNew}");
            }

            // A new-custom branch name is trimmed, checked as a valid Git branch name, and must
            // not already exist in the working directory before it is stored back on the request.
            if (targetBranchMode == AutoComposeTargetBranchModeNewCustom)
            {
                if (string.IsNullOrWhiteSpace(request.TargetBranchName))
                {
                    return BuildCalreroTaskFailure("TargetBranchName is required when targetBranchMode is new-custom");
                }

                var normalizedTargetBranchName = request.TargetBranchName.Trim();
                if (!await _gitService.IsBranchNameValidAsync(workingDirectory, normalizedTargetBranchName))
                {
                    return BuildCalreroTaskFailure($"TargetBranchName '{normalizedTargetBranchName}' is not a valid Git branch name");
                }

                if (await _gitService.BranchExistsAsync(workingDirectory, normalizedTargetBranchName))
                {
                    return BuildCalreroTaskFailure(
                        $"TargetBranchName '{normalizedTargetBranchName}' already exists in the selected repository");
                }

                request.TargetBranchName = normalizedTargetBranchName;
            }
            else
            {
                // Clearing the name for other modes keeps a stray name out of the template
                // variables.
                request.TargetBranchName = null;
            }

            // Pushing the current branch of the main repository requires a named branch; an empty
            // result or HEAD (a detached checkout) is rejected with a named precondition.
            if (isMainRepositoryTarget && request.NeedPush && targetBranchMode == AutoComposeTargetBranchModeCurrent)
            {
                var currentBranch = await _gitService.GetCurrentBranchAsync(workingDirectory);
                if (string.IsNullOrWhiteSpace(currentBranch) ||
                    string.Equals(currentBranch, "HEAD", StringComparison.OrdinalIgnoreCase))
                {
                    _logger.LogInformation(
                        "Rejecting auto compose queue request because the main repository current branch could not be validated. ProjectId={ProjectId} RepositoryPath={RepositoryPath} WorkingDirectory={WorkingDirectory} ScriptKey={ScriptKey} CurrentBranch={CurrentBranch}",
                        request.ProjectId,
                        resolvedRepositoryPath,
                        workingDirectory,
                        calreroTaskScenario.ScriptKey,
                        currentBranch ?? "(none)");

                    return BuildCalreroTaskFailure(
                        "Unable to validate the current branch for main repository auto compose push",
                        repositoryPath: resolvedRepositoryPath,
                        workingDirectory: workingDirectory,
                        scriptKey: calreroTaskScenario.ScriptKey,
                        rejectedPrecondition: "root-repository-current-branch-must-be-resolvable-before-push",
                        currentBranch: currentBranch,
                        targetType: normalizedTargetType,
                        vaultId: request.VaultId);
                }
            }
        }

        var baseVariables = new Dictionary<string, object?>();
        // The raw message becomes a template variable only when it was not parsed as auto-compose
        // runtime context.
        if (!string.IsNullOrEmpty(request.Message) && autoComposeRuntimeContext is null)
        {
            baseVariables["message"] = request.Message;
        }

        baseVariables["needPush"] = request.NeedPush;
        if (isAutoComposeCommitPrompt)
        {
            baseVariables["pullRebaseBeforePush"] = pullRebaseBeforePush;
            baseVariables["pullRebaseBeforePushRequested"] = requestedPullRebaseBeforePush;
        }
        // Project and working-directory values are set here so templates see them, and set again
        // after preset context is merged so a preset entry cannot replace them.
        baseVariables["projectId"] = calreroTaskContext.ProjectId.Value.ToString("D");
        baseVariables["projectName"] = calreroTaskContext.ProjectName;
        baseVariables["projectPath"] = calreroTaskContext.ProjectPath;
        baseVariables["workingDirectory"] = workingDirectory;
        CoAuthorInjector.CoAuthorResolution? commitCoAuthorResolution = null;
        if (isAutoComposeCommitPrompt)
        {
            // With no resolved preference, the Git service resolves a co-author from the working
            // directory, so the prompt context always gets a resolution for auto compose.
            commitCoAuthorResolution = coAuthorResolution ??
                await _gitService.ResolveCoAuthorPreferenceAsync(workingDirectory, (CoAuthorPreference?)null);
            AddCoAuthoredByPromptContext(baseVariables, commitCoAuthorResolution);
        }

        if (!string.IsNullOrEmpty(resolvedRepositoryPath))
        {
            baseVariables["repositoryPath"] = resolvedRepositoryPath;
        }

        // Vault variables are added only for vault targets, and each one only when it has a
        // non-blank value.
        if (string.Equals(normalizedTargetType, "vault", StringComparison.Ordinal))
        {
            baseVariables["targetType"] = "vault";
            if (!string.IsNullOrWhiteSpace(resolvedVaultId))
            {
                baseVariables["vaultId"] = resolvedVaultId;
            }

            if (!string.IsNullOrWhiteSpace(resolvedVaultName))
            {
                baseVariables["vaultName"] = resolvedVaultName;
            }

            if (!string.IsNullOrWhiteSpace(resolvedVaultType))
            {
                baseVariables["vaultType"] = resolvedVaultType;
            }

        }

        if (isResearchInvestigationPrompt)
        {
            baseVariables["researchDirection"] = request.ResearchDirection!;
            // The docs and repos folders sit under the vault working directory; for example
            // "/vaults/x" gives "/vaults/x/docs" and "/vaults/x/repos".
            baseVariables["docsDirectory"] = Path.Combine(workingDirectory!, "docs");
            baseVariables["reposDirectory"] = Path.Combine(workingDirectory!, "repos");
            if (!string.IsNullOrWhiteSpace(resolvedVaultId))
            {
                baseVariables["outputVaultId"] = resolvedVaultId;
            }

            if (!string.IsNullOrWhiteSpace(resolvedVaultName))
            {
                baseVariables["outputVaultName"] = resolvedVaultName;
            }

            if (!string.IsNullOrWhiteSpace(resolvedVaultType))
            {
                baseVariables["outputVaultType"] = resolvedVaultType;
            }

            if (request.RepositoryUrls is { Count: > 0 })
            {
                baseVariables["repositoryUrls"] = request.RepositoryUrls;
            }
        }

        if (isResearchInvestigationPrompt || resolvedPresetTask is not null)
        {
            if (referenceVaults.Count > 0)
            {
                // Reference vaults and target projects are flattened into plain dictionaries and
                // template models so the prompt renderer can walk them.
                baseVariables["referenceVaults"] = referenceVaults.Select(referenceVault => new Dictionary<string, object?>
                {
                    ["id"] = referenceVault.Id,
                    ["name"] = referenceVault.Name,
                    ["type"] = referenceVault.Type,
                    ["physicalPath"] = referenceVault.PhysicalPath,
                    ["accessType"] = referenceVault.AccessType
                }).ToList();
            }
        }

        if (isResearchInvestigationPrompt || resolvedPresetTask is not null)
        {
            if (renderedTargetProjects.Count > 0)
            {
                baseVariables["targetProjects"] = renderedTargetProjects.Select(project => project.ToTemplateModel()).ToList();
            }
        }

        if (resolvedPresetTask is not null)
        {
            // Preset prompt context overwrites any earlier variable with the same key.
            foreach (var entry in resolvedPresetTask.PromptContext)
            {
                baseVariables[entry.Key] = entry.Value;
            }
        }

        // Reapplied after the preset merge so these keys always carry the context values, whatever
        // the preset supplied.
        baseVariables["projectId"] = calreroTaskContext.ProjectId.Value.ToString("D");
        baseVariables["projectName"] = calreroTaskContext.ProjectName;
        baseVariables["projectPath"] = calreroTaskContext.ProjectPath;
        baseVariables["workingDirectory"] = workingDirectory;
        // Boolean flags for each branch mode let templates branch without comparing strings.
        if (isAutoComposeCommitPrompt && targetBranchMode is not null)
        {
            baseVariables["targetBranchMode"] = targetBranchMode;
            baseVariables["targetBranchIsNewCustom"] = targetBranchMode == AutoComposeTargetBranchModeNewCustom;
            baseVariables["targetBranchIsAiGeneratedNew"] = targetBranchMode == AutoComposeTargetBranchModeAiGeneratedNew;
            if (!string.IsNullOrWhiteSpace(request.TargetBranchName))
            {
                baseVariables["targetBranchName"] = request.TargetBranchName;
            }
        }

        // The profile is exposed both as one nested object and as flat name and email variables.
        if (gitProfile is not null)
        {
            baseVariables["gitProfile"] = new Dictionary<string, object?>
            {
                ["id"] = gitProfile.Id,
                ["name"] = gitProfile.Name,
                ["email"] = gitProfile.Email
            };
            baseVariables["gitProfileName"] = gitProfile.Name;
            baseVariables["gitProfileEmail"] = gitProfile.Email;
        }

        if (isAutoComposeCommitPrompt)
        {
            baseVariables["signedOffByEnabled"] = canUseAutoComposeSignedOffByTrailer;
            // The signed-off-by part of the trailer uses the Git profile only when it is enabled;
            // passing null leaves it out. No variable is set when no trailer block results.
            var commitTrailerBlock = BuildCommitTrailerBlock(
                commitCoAuthorResolution,
                canUseAutoComposeSignedOffByTrailer ? gitProfile : null);

            if (commitTrailerBlock is not null)
            {
                baseVariables["commitTrailerBlock"] = commitTrailerBlock;
            }
        }

        // The interactive-control resolver is optional and fetched from the root provider; when it
        // is absent, or the scenario has no executor type, hints are not omitted.
        var agentCliInteractiveControlResolver = _rootServiceProvider.GetService(typeof(IAgentCliInteractiveControlResolver))
            as IAgentCliInteractiveControlResolver;
        var omitNonInteractiveHints = calreroTaskScenario.ExecutorType is { } scenarioExecutorType &&
                                     agentCliInteractiveControlResolver is not null
            && await agentCliInteractiveControlResolver.ShouldOmitNonInteractiveHintsAsync(
                scenarioExecutorType,
                cancellationToken: default);

        baseVariables["omitNonInteractiveHints"] = omitNonInteractiveHints;
        string renderedMessage;
        // Preset requests render through the preset definition and its prompt selection; all
        // others load the template by prompt id.
        if (resolvedPresetTask is not null)
        {
            renderedMessage = resolvedPresetTask.Definition.RenderPrompt(
                resolvedPresetTask.PromptSelection,
                baseVariables);
        }
        else
        {
            var renderedMessageCandidate = await _promptProvider.GetPromptByIdAsync(
                promptId!,
                baseVariables,
                default);
            // The template must exist even when the caller's own message will replace its output.
            if (string.IsNullOrEmpty(renderedMessageCandidate))
            {
                return BuildCalreroTaskFailure($"Prompt template with ID '{promptId}' not found");
            }

            // A caller message is used as is only when it was not auto-compose runtime context;
            // otherwise the rendered template is the message.
            renderedMessage = !string.IsNullOrEmpty(request.Message)
                              && autoComposeRuntimeContext is null
                ? request.Message
                : renderedMessageCandidate;
        }

        // Draft image links are validated against the rendered text before any session is created.
        ValidateDraftImageLinks(renderedMessage, request.DraftImageRefs);

        // The normal-session preset creates a plain chat. It gets none of the CalreroTask dispatch
        // metadata, and the message is sent directly in Edit mode instead of being queued.
        if (isNormalSessionPrompt && resolvedPresetTask is not null)
        {
            // The normal-session preset gets its own metadata plus the scheduled-plan origin, and
            // keeps the caller's HeroId rather than the scenario's hero.
            var createNormalSessionResult = await sessionManagerGrain.CreateChatSessionAsync(
                new ChatSessionCreateCommand
                {
                    ProjectId = projectId,
                    Title = request.Title,
                    IsDefaultTitle = request.IsDefaultTitle,
                    HeroId = request.HeroId,
                    Metadata = SessionCreationSupport.UpsertScheduledPlanOrigin(
                        BuildNormalSessionPresetMetadata(
                            resolvedPresetTask,
                            promptId!,
                            calreroTaskContext.ProjectId.Value.ToString("D"),
                            calreroTaskContext.ProjectName,
                            calreroTaskContext.ProjectPath,
                            workingDirectory,
                            resolvedRepositoryPath,
                            resolvedVaultId,
                            resolvedVaultName,
                            resolvedVaultType,
                            resolvedVaultPath,
                            referenceVaults,
                            renderedTargetProjects),
                        origin),
                    WorkingDirectory = workingDirectory
                });
            var normalSessionId = createNormalSessionResult.Session.SessionId;

            // When the gate declines, the new chat is archived but the response still reports it
            // as created, with no message sent.
            if (preDispatchGate is not null &&
                !await preDispatchGate(BuildPreDispatchContext(normalSessionId.Value, workingDirectory, calreroTaskContext)))
            {
                await _grainFactory.GetSessionGrain(normalSessionId).ArchiveChatAsync(normalSessionId);

                return CalreroTaskSessionCreationResult.Created(
                    SessionCreationSupport.BuildCreateSessionResponse(
                        createNormalSessionResult.Session,
                        createNormalSessionResult.ChatExecutorType ?? createNormalSessionResult.ChatHero?.ExecutorType,
                        createNormalSessionResult.ChatHero));
            }

            // Image references need the new session id, so they are normalized and the message
            // links rewritten only after the session exists; a null rewrite becomes an empty
            // message.
            var normalSessionImageRefs = await NormalizeChatImageReferencesAsync(normalSessionId, request.DraftImageRefs, ownerUserId);
            var normalSessionMessage = SessionCreationSupport.RewriteDraftImageLinks(renderedMessage, normalSessionId.Value, request.DraftImageRefs, normalSessionImageRefs)
                                       ?? string.Empty;
            var normalSessionGrain = _grainFactory.GetSessionGrain(normalSessionId);
            await normalSessionGrain.SendChatMessageAsync(
                normalSessionMessage,
                MessageMode.Edit,
                BuildChatImageRefsMetadata(normalSessionImageRefs));

            var createdChat = createNormalSessionResult.ChatHero;
            var createdChatExecutorType = createNormalSessionResult.ChatExecutorType;
            // When creation did not return the chat hero, it is read from the session grain and
            // its executor type fills a missing one.
            if (createdChat is null)
            {
                createdChat = await normalSessionGrain.GetChatHeroAsync();
                createdChatExecutorType ??= createdChat?.ExecutorType;
            }

            _logger.LogInformation(
                "Created normal-session preset chat {SessionId}. PromptId={PromptId} RepositoryPath={RepositoryPath} WorkingDirectory={WorkingDirectory}",
                normalSessionId.Value,
                promptId,
                resolvedRepositoryPath ?? "(project-root)",
                workingDirectory);

            return CalreroTaskSessionCreationResult.Created(
                SessionCreationSupport.BuildCreateSessionResponse(
                    createNormalSessionResult.Session,
                    createdChatExecutorType,
                    createdChat));
        }

        if (!string.IsNullOrEmpty(request.RepositoryPath))
        {
            workingDirectory = calreroTaskContext.WorkingDirectory;
        }

        // The metadata model is serialized into the session's initial metadata; keys are added for
        // the script, target, vault and research details that apply.
        var metadataModel = new Dictionary<string, object?>
        {
            ["promptId"] = promptId!,
            ["projectId"] = calreroTaskContext.ProjectId.Value.ToString("D"),
            ["projectName"] = calreroTaskContext.ProjectName,
            ["projectPath"] = calreroTaskContext.ProjectPath,
            ["workingDirectory"] = workingDirectory
        };
        metadataModel["calreroTaskScriptKey"] = calreroTaskScenario.ScriptKey;
        metadataModel["calreroTaskTargetType"] = normalizedTargetType;
        if (!string.IsNullOrWhiteSpace(resolvedRepositoryPath))
        {
            metadataModel["calreroTaskResolvedRepositoryPath"] = resolvedRepositoryPath;
        }

        if (!string.IsNullOrWhiteSpace(resolvedVaultId))
        {
            metadataModel["calreroTaskVaultId"] = resolvedVaultId;
        }

        if (!string.IsNullOrWhiteSpace(resolvedVaultName))
        {
            metadataModel["calreroTaskVaultName"] = resolvedVaultName;
        }

        if (!string.IsNullOrWhiteSpace(resolvedVaultType))
        {
            metadataModel["calreroTaskVaultType"] = resolvedVaultType;
        }

        // Research is itself a preset, so the else branch covers every other preset; both branches
        // add reference vaults and target projects, and only research adds output-vault and URL
        // entries.
        if (isResearchInvestigationPrompt)
        {
            metadataModel["calreroTaskResearchDirection"] = request.ResearchDirection;
            if (!string.IsNullOrWhiteSpace(resolvedVaultId))
            {
                metadataModel["calreroTaskOutputVaultId"] = resolvedVaultId;
            }

            if (!string.IsNullOrWhiteSpace(resolvedVaultName))
            {
                metadataModel["calreroTaskOutputVaultName"] = resolvedVaultName;
            }

            if (!string.IsNullOrWhiteSpace(resolvedVaultType))
            {
                metadataModel["calreroTaskOutputVaultType"] = resolvedVaultType;
            }

            if (!string.IsNullOrWhiteSpace(resolvedVaultPath))
            {
                metadataModel["calreroTaskOutputVaultPath"] = resolvedVaultPath;
            }

            // The nested research output vault entry needs both an id and a path; name and type
            // are added to that same dictionary when present.
            if (!string.IsNullOrWhiteSpace(resolvedVaultId) && !string.IsNullOrWhiteSpace(resolvedVaultPath))
            {
                metadataModel["researchOutputVault"] = new Dictionary<string, object?>
                {
                    ["id"] = resolvedVaultId,
                    ["workspacePath"] = resolvedVaultPath
                };
                if (!string.IsNullOrWhiteSpace(resolvedVaultName))
                {
                    ((Dictionary<string, object?>)metadataModel["researchOutputVault"]!)["name"] = resolvedVaultName;
                }

                if (!string.IsNullOrWhiteSpace(resolvedVaultType))
                {
                    ((Dictionary<string, object?>)metadataModel["researchOutputVault"]!)["type"] = resolvedVaultType;
                }
            }

            if (request.RepositoryUrls is { Count: > 0 })
            {
                metadataModel["calreroTaskResearchRepositoryUrls"] = request.RepositoryUrls;
            }

            if (referenceVaults.Count > 0)
            {
                metadataModel["calreroTaskReferenceVaults"] = referenceVaults.Select(referenceVault => new Dictionary<string, object?>
                {
                    ["id"] = referenceVault.Id,
                    ["name"] = referenceVault.Name,
                    ["type"] = referenceVault.Type,
                    ["physicalPath"] = referenceVault.PhysicalPath,
                    ["accessType"] = referenceVault.AccessType
                }).ToList();
            }

            if (renderedTargetProjects.Count > 0)
            {
                metadataModel["targetProjects"] = renderedTargetProjects
                    .Select(project => project.Project.ToMetadata(project.RepositoryScopeFallback))
                    .ToList();
            }
        }
        else if (resolvedPresetTask is not null)
        {
            if (referenceVaults.Count > 0)
            {
                metadataModel["calreroTaskReferenceVaults"] = referenceVaults.Select(referenceVault => new Dictionary<string, object?>
                {
                    ["id"] = referenceVault.Id,
                    ["name"] = referenceVault.Name,
                    ["type"] = referenceVault.Type,
                    ["physicalPath"] = referenceVault.PhysicalPath,
                    ["accessType"] = referenceVault.AccessType
                }).ToList();
            }

            if (renderedTargetProjects.Count > 0)
            {
                metadataModel["targetProjects"] = renderedTargetProjects
                    .Select(project => project.Project.ToMetadata(project.RepositoryScopeFallback))
                    .ToList();
            }
        }

        if (resolvedPresetTask is not null)
        {
            // Preset metadata overwrites earlier keys, except the project and working-directory
            // keys, which are written again below.
            foreach (var entry in resolvedPresetTask.Metadata)
            {
                metadataModel[entry.Key] = entry.Value;
            }

            if (resolvedPresetTask.TargetRepositories.Count > 0)
            {
                // A target repository without an access type is recorded with write access.
                metadataModel["targetRepositories"] = resolvedPresetTask.TargetRepositories.Select(repository => new Dictionary<string, object?>
                {
                    ["path"] = repository.Path,
                    ["name"] = repository.Name,
                    ["displayName"] = repository.DisplayName,
                    ["accessType"] = repository.AccessType ?? VaultAccessWrite
                }).ToList();
            }
        }

        metadataModel["projectId"] = calreroTaskContext.ProjectId.Value.ToString("D");
        metadataModel["projectName"] = calreroTaskContext.ProjectName;
        metadataModel["projectPath"] = calreroTaskContext.ProjectPath;
        metadataModel["workingDirectory"] = workingDirectory;
        metadataModel["calreroTaskSelectionSource"] = calreroTaskScenario.Source;
        if (!string.IsNullOrWhiteSpace(calreroTaskScenario.HeroName))
        {
            metadataModel["calreroTaskHeroName"] = calreroTaskScenario.HeroName;
        }

        if (gitProfile is not null)
        {
            metadataModel["calreroTaskGitProfileName"] = gitProfile.Name;
            metadataModel["calreroTaskGitProfileEmail"] = gitProfile.Email;
            metadataModel["calreroTaskGitProfileSource"] = gitProfileSource;
        }

        if (isAutoComposeCommitPrompt)
        {
            metadataModel["calreroTaskSignedOffByEnabled"] = canUseAutoComposeSignedOffByTrailer;
            metadataModel["calreroTaskPullRebaseBeforePush"] = pullRebaseBeforePush;
            metadataModel["calreroTaskPullRebaseBeforePushRequested"] = requestedPullRebaseBeforePush;
            // Without a co-author resolution the mode falls back to the default-source marker.
            metadataModel["calreroTaskCoAuthoredByMode"] = coAuthorResolution?.Mode ?? GitProfileSourceDefault;
            if (coAuthorResolution?.Signature is not null)
            {
                metadataModel["calreroTaskCoAuthoredByName"] = coAuthorResolution.Signature.Name;
                metadataModel["calreroTaskCoAuthoredByEmail"] = coAuthorResolution.Signature.Email;
            }
        }

        // The serialized model is passed through each metadata helper in turn: dispatch status
        // queued, hero chat binding when a hero was chosen, title optimization state, then the
        // scheduled-plan origin.
        var initialMetadataJson = JsonSerializer.Serialize(metadataModel);
        initialMetadataJson = AutoTaskDispatchMetadata.Upsert(
            initialMetadataJson,
            "queued",
            promptId,
            calreroTaskContext.ProjectId.Value.ToString("D"),
            calreroTaskContext.ProjectName,
            calreroTaskContext.ProjectPath,
            resolvedRepositoryPath,
            workingDirectory);
        if (!string.IsNullOrWhiteSpace(calreroTaskScenario.HeroId))
        {
            initialMetadataJson = UpsertChatBindingMetadata(
                initialMetadataJson,
                calreroTaskScenario.HeroId);
        }

        initialMetadataJson = ConversationTitleOptimizationSessionMetadata.Initialize(
            initialMetadataJson,
            request.Title,
            request.IsDefaultTitle);
        // If the origin helper returns null, the JSON from the previous step is kept.
        initialMetadataJson = SessionCreationSupport.UpsertScheduledPlanOrigin(initialMetadataJson, origin) ??
                              initialMetadataJson;

        // The task session is created as a Chat session whose whole CalreroTask state lives in the
        // metadata JSON.
        var createResult = await CreateSessionThroughManagerAsync(
            SessionCreationSupport.BuildSessionCreateCommand(
                request.ProjectId,
                request.Title,
                SessionType.Chat,
                null,
                null,
                metadata: initialMetadataJson,
                workingDirectory: workingDirectory));

        // Get the created session
        var sessionId = createResult.SessionId;

        // A declining gate archives the session and returns it as created, without sending the
        // initial message.
        if (preDispatchGate is not null)
        {
            var shouldDispatch = await preDispatchGate(
                BuildPreDispatchContext(sessionId.Value, workingDirectory, calreroTaskContext));
            if (!shouldDispatch)
            {
                await _grainFactory.GetSessionGrain(sessionId).ArchiveChatAsync(sessionId);

                var cancelledHero = await _grainFactory.GetSessionGrain(sessionId).GetChatHeroAsync();
                return CalreroTaskSessionCreationResult.Created(
                    SessionCreationSupport.BuildCreateSessionResponse(createResult, cancelledHero?.ExecutorType, cancelledHero));
            }
        }

        // As in the normal-session path, image refs and links are tied to the new session id
        // before the message is built.
        var normalizedImageRefs = await NormalizeChatImageReferencesAsync(sessionId, request.DraftImageRefs, ownerUserId);
        var normalizedMessage = SessionCreationSupport.RewriteDraftImageLinks(renderedMessage, sessionId.Value, request.DraftImageRefs, normalizedImageRefs)
                                ?? string.Empty;

        var initialMessageCommand = new CalreroTaskInitialMessageCommand
        {
            SessionId = sessionId,
            Content = normalizedMessage,
            ImageRefsJson = SerializeChatImageRefs(normalizedImageRefs),
            HeroId = calreroTaskScenario.HeroId,
            PromptId = promptId,
            ProjectId = calreroTaskContext.ProjectId.Value.ToString("D"),
            ProjectName = calreroTaskContext.ProjectName,
            ProjectPath = calreroTaskContext.ProjectPath,
            RepositoryPath = resolvedRepositoryPath,
            WorkingDirectory = workingDirectory
        };

        // A failure while queuing does not fail the request: the session is marked as
        // dispatch-failed and still returned. Because the achievement call sits inside the same
        // try, an error there also marks the dispatch failed.
        try
        {
            await _grainFactory.GetSessionGrain(sessionId).SendCalreroTaskInitialMessageAsync(initialMessageCommand);
            if (isAutoComposeCommitPrompt)
            {
                await TryRecordAutoComposeCommitAchievementAsync(
                    createResult,
                    promptId!,
                    calreroTaskScenario.ScriptKey,
                    resolvedRepositoryPath,
                    workingDirectory);
            }

            _logger.LogInformation(
                "Queued CalreroTask session {SessionId}. PromptId={PromptId} TargetType={TargetType} RepositoryPath={RepositoryPath} WorkingDirectory={WorkingDirectory} ScriptKey={ScriptKey}",
                sessionId.Value,
                promptId,
                normalizedTargetType,
                resolvedRepositoryPath ?? "(project-root)",
                workingDirectory,
                calreroTaskScenario.ScriptKey);
        }
        catch (Exception ex)
        {
            _logger.LogError(
                ex,
                "Failed to queue CalreroTask initial dispatch for session {SessionId}. TargetType={TargetType} RepositoryPath={RepositoryPath} WorkingDirectory={WorkingDirectory} ScriptKey={ScriptKey}",
                sessionId.Value,
                normalizedTargetType,
                resolvedRepositoryPath ?? "(project-root)",
                workingDirectory,
                calreroTaskScenario.ScriptKey);
            // The marked result replaces createResult, so the response reflects the failed
            // dispatch state.
            createResult = await MarkCalreroTaskDispatchFailedAsync(
                createResult,
                promptId!,
                calreroTaskContext.ProjectId.Value.ToString("D"),
                calreroTaskContext.ProjectName,
                calreroTaskContext.ProjectPath,
                resolvedRepositoryPath,
                workingDirectory,
                ex.Message);
        }

        // The hero is read after dispatch so the response carries the session's current hero and
        // executor type.
        var chatHero = await _grainFactory.GetSessionGrain(sessionId).GetChatHeroAsync();
        return CalreroTaskSessionCreationResult.Created(
            SessionCreationSupport.BuildCreateSessionResponse(createResult, chatHero?.ExecutorType, chatHero));
    }
}

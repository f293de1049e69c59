/*
 * Handles a POST that turns a prompt id into a queued automation session. The request is
 * validated, then the project's session manager grain prepares the auto-task context: working
 * directory, project path and projects to scan. An executor hero is resolved next, and branch
 * options are checked for auto-compose-commit prompts. Two dictionaries are built: one renders the
 * prompt template, the other becomes the session's stored metadata JSON. The session is created
 * before its initial message goes to the session grain, and a failed dispatch marks the session
 * failed but still returns 200.
 */
using System.Net.WebSockets;
using System.Collections.Concurrent;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Orleans;
using CalsaBex.ClaudeHelper.Services;
using CalsaBex.Application.MonoSpecs;
using CalsaBex.Models;
using CalsaBex.Orleans;
using Volo.Abp;
using Volo.Abp.AspNetCore.Mvc;

namespace CalsaBex.Web.Controllers;

/// <summary>
/// Manages Claude Sessions — create, send messages, interrupt, and permission handling
/// </summary>
public partial class SessionsController : AbpControllerBase
{
    /// <summary>
    /// Create automated task session
    /// </summary>
    [HttpPost("auto")]
    public async Task<ActionResult<SessionResponseDto>> CreateAutoTask(
        [FromBody] CreateAutoTaskSessionRequest request)
    {
        // Required fields are checked before any grain or git call, so malformed requests get a
        // 400 without side effects.
        if (string.IsNullOrWhiteSpace(request.Title))
            return BadRequest(new { error = "Title is required" });

        if (request.ProjectId == Guid.Empty)
            return BadRequest(new { error = "ProjectId is required" });

        if (string.IsNullOrWhiteSpace(request.PromptId))
            return BadRequest(new { error = "PromptId is required" });
        // The normalized path is written back into the request, because the context command, the
        // logs and the repositoryPath copy all read request.RepositoryPath afterwards.
        request.RepositoryPath = NormalizeRepositoryPath(request.RepositoryPath);

        var projectId = ProjectId.New(request.ProjectId);
        // The manager grain is keyed by project id, and its context result supplies the
        // WorkingDirectory, ProjectPath and ProjectsToScan used by the rest of the method.
        var sessionMgrGrain = _grainFactory.GetSessionManagerGrain(projectId);

        AutoTaskContextResult autoTaskContext;
        try
        {
            // A null ProjectIds list stays null, and otherwise each raw Guid is wrapped with
            // ProjectId.New.
            autoTaskContext = await sessionMgrGrain.PrepareAutoTaskContextAsync(new AutoTaskContextCommand
            {
                ProjectId = projectId,
                RepositoryPath = request.RepositoryPath,
                ProjectIds = request.ProjectIds?.Select(ProjectId.New).ToList()
            });
        }
        catch (BusinessException ex) when (ex.Code == "PCode.Project.NotFound")
        {
            // The filtered clause takes only the not-found code and maps it to 404, and every
            // other BusinessException from context preparation becomes a 400 with its message.
            return NotFound(new { error = $"Project with ID {request.ProjectId} not found" });
        }
        catch (BusinessException ex)
        {
            return BadRequest(new { error = ex.Message });
        }

        // The prefix match ignores case, so "User-Preset.x" also counts as a user preset.
        var isUserPresetScenario = request.PromptId.StartsWith("user-preset.", StringComparison.OrdinalIgnoreCase);
        var isUnifiedDocumentMaintenanceScenario = IsUnifiedDocumentMaintenancePrompt(request.PromptId);
        var isAutoComposeCommitScenario = IsAutoComposeCommitPrompt(request.PromptId);
        var normalizedTargetBranchMode = NormalizeTargetBranchMode(request.TargetBranchMode);
        // The runtime context is parsed from the message only for auto-compose prompts, and when
        // it is non-null the raw message is kept out of the template metadata and never replaces
        // the rendered prompt.
        var autoComposeRuntimeContext = isAutoComposeCommitScenario
            ? TryParseAutoComposeRuntimeContext(request.Message)
            : null;
        // Hero resolution runs for every prompt type, and its SelectionSource decides below
        // whether the request can continue at all.
        var autoTaskDungeonResolution = await ResolveAutoTaskDungeonAsync(request);

        _logger.LogInformation(
            "AutoTask executor resolution for prompt {PromptId}. ResolvedExecutor={ResolvedExecutor}, ScriptKey={ScriptKey}, Source={Source}, HeroId={HeroId}, Hero={HeroName}, RepositoryPath={RepositoryPath}, WorkingDirectory={WorkingDirectory}",
            request.PromptId,
            autoTaskDungeonResolution.DefaultExecutorType?.ToString() ?? "no-executable-hero",
            autoTaskDungeonResolution.ScriptKey,
            autoTaskDungeonResolution.SelectionSource,
            autoTaskDungeonResolution.HeroId ?? "(none)",
            autoTaskDungeonResolution.HeroName ?? "(none)",
            request.RepositoryPath ?? "(project-root)",
            autoTaskContext.WorkingDirectory);

        if (string.Equals(autoTaskDungeonResolution.SelectionSource, "no-executable-hero", StringComparison.Ordinal))
        {
            // Having no executable hero is reported through the auto-task failure response, not
            // through BadRequest, and it is checked before the user-preset message check.
            return BuildAutoTaskFailure(
                reason: "no-executable-hero",
                repositoryPath: request.RepositoryPath,
                workingDirectory: autoTaskContext.WorkingDirectory,
                scriptKey: autoTaskDungeonResolution.ScriptKey);
        }

        // The check for a blank user-preset message comes after hero resolution, so a request
        // lacking both a hero and a message gets the no-executable-hero failure.
        if (isUserPresetScenario && string.IsNullOrWhiteSpace(request.Message))
            return BadRequest(new { error = "Message is required for user-preset scenario" });

        var workingDirectory = autoTaskContext.WorkingDirectory;
        var repositoryPath = request.RepositoryPath;
        var isMainRepositoryPath = IsMainRepositoryPath(repositoryPath);

        if (isAutoComposeCommitScenario)
        {
            // A null result from NormalizeTargetBranchMode means the mode is unsupported, and the
            // error lists the three accepted constants.
            if (normalizedTargetBranchMode is null)
            {
                return BadRequest(new
                {
                    error = $"Unsupported targetBranchMode '{request.TargetBranchMode}'. Supported values: {AutoComposeTargetBranchModeCurrent}, {AutoComposeTargetBranchModeNewCustom}, {AutoComposeTargetBranchModeAiGeneratedNew}"
                });
            }

            if (string.Equals(normalizedTargetBranchMode, AutoComposeTargetBranchModeNewCustom, StringComparison.Ordinal))
            {
                if (string.IsNullOrWhiteSpace(request.TargetBranchName))
                {
                    return BadRequest(new
                    {
                        error = "TargetBranchName is required when targetBranchMode is new-custom"
                    });
                }

                // The trimmed name is what gets validated and stored, so " feature/x " is checked
                // and kept as "feature/x".
                var normalizedTargetBranchName = request.TargetBranchName.Trim();
                // Name validity is checked against the git repository in the working directory
                // before existence, so an invalid name never reaches the existence lookup.
                var isValidBranchName = await _gitService.IsBranchNameValidAsync(workingDirectory, normalizedTargetBranchName);
                if (!isValidBranchName)
                {
                    return BadRequest(new
                    {
                        error = $"TargetBranchName '{normalizedTargetBranchName}' is not a valid Git branch name"
                    });
                }

                var exists = await _gitService.BranchExistsAsync(workingDirectory, normalizedTargetBranchName);
                if (exists)
                {
                    return BadRequest(new
                    {
                        error = $"TargetBranchName '{normalizedTargetBranchName}' already exists in the selected repository"
                    });
                }

                // The stored name is the trimmed one, which is what ends up in targetBranchName in
                // the template metadata.
                request.TargetBranchName = normalizedTargetBranchName;
            }
            else
            {
                // For every mode other than new-custom, any supplied branch name is dropped, so it
                // never reaches the metadata.
                request.TargetBranchName = null;
            }

            // The current branch is checked only when pushing from the main repository in
            // current-branch mode, because that push goes to whatever branch is checked out.
            if (isMainRepositoryPath && request.NeedPush && string.Equals(normalizedTargetBranchMode, AutoComposeTargetBranchModeCurrent, StringComparison.Ordinal))
            {
                var currentBranch = await _gitService.GetCurrentBranchAsync(workingDirectory);
                // A blank result or the literal "HEAD", compared without case, counts as an
                // unresolvable branch.
                if (string.IsNullOrWhiteSpace(currentBranch) || string.Equals(currentBranch, "HEAD", StringComparison.OrdinalIgnoreCase))
                {
                    _logger.LogWarning(
                        "Rejecting auto compose queue request because the main repository current branch could not be validated. ProjectId={ProjectId} RepositoryPath={RepositoryPath} WorkingDirectory={WorkingDirectory} ScriptKey={ScriptKey} CurrentBranch={CurrentBranch}",
                        request.ProjectId,
                        repositoryPath,
                        workingDirectory,
                        autoTaskDungeonResolution.ScriptKey,
                        currentBranch ?? "(none)");

                    // This failure carries a machine-readable reason code and the branch value
                    // that was read, so the caller can tell why the push was refused.
                    return BuildAutoTaskFailure(
                        "Unable to validate the current branch for main repository auto compose push",
                        repositoryPath,
                        workingDirectory,
                        autoTaskDungeonResolution.ScriptKey,
                        "root-repository-current-branch-must-be-resolvable-before-push",
                        currentBranch);
                }
            }
        }

        // These values feed only the prompt template rendering further down and are not serialized
        // into the session metadata.
        var customMetadata = new Dictionary<string, object>();
        if (!string.IsNullOrEmpty(request.Message) && autoComposeRuntimeContext == null)
        {
            customMetadata["message"] = request.Message;
        }

        // needPush and projectPath are always set, and projectPath holds the working directory,
        // not autoTaskContext.ProjectPath.
        customMetadata["needPush"] = request.NeedPush;
        customMetadata["projectPath"] = workingDirectory;
        if (!string.IsNullOrEmpty(repositoryPath))
        {
            customMetadata["repositoryPath"] = repositoryPath;
        }
        if (isAutoComposeCommitScenario && normalizedTargetBranchMode is not null)
        {
            customMetadata["targetBranchMode"] = normalizedTargetBranchMode;
            if (!string.IsNullOrWhiteSpace(request.TargetBranchName))
            {
                customMetadata["targetBranchName"] = request.TargetBranchName;
            }
        }

        // The git profile is written both as a nested object and as flat name and email keys, so
        // templates can use either form.
        if (autoComposeRuntimeContext?.GitProfile is not null)
        {
            var gitProfilePayload = new Dictionary<string, object>
            {
                { "id", autoComposeRuntimeContext.GitProfile.Id },
                { "name", autoComposeRuntimeContext.GitProfile.Name },
                { "email", autoComposeRuntimeContext.GitProfile.Email }
            };
            customMetadata["gitProfile"] = gitProfilePayload;
            customMetadata["gitProfileName"] = autoComposeRuntimeContext.GitProfile.Name;
            customMetadata["gitProfileEmail"] = autoComposeRuntimeContext.GitProfile.Email;
        }

        if (isUnifiedDocumentMaintenanceScenario)
        {
            // Both document paths sit inside the working directory, so for a sub-repository they
            // point at that repository's files.
            customMetadata["agentsFilePath"] = Path.Combine(workingDirectory, "AGENTS.md");
            customMetadata["claudeFilePath"] = Path.Combine(workingDirectory, "CLAUDE.md");
            customMetadata["docMaintenanceMode"] = "claude-to-agents";
        }

        if (!string.IsNullOrEmpty(request.PromptId) && request.PromptId.StartsWith("project-keywords-generation"))
        {
            // Unlike projectPath above, the output path is the project path from the context.
            customMetadata["outputPath"] = autoTaskContext.ProjectPath;
        }


        // projectPaths is added only when the request named extra projects and the context
        // returned at least one project to scan.
        if (request.ProjectIds != null && request.ProjectIds.Count > 0)
        {
            var projectPaths = new List<Dictionary<string, object>>();
            foreach (var projectRef in autoTaskContext.ProjectsToScan)
            {
                projectPaths.Add(new Dictionary<string, object>
                {
                    { "path", projectRef.ProjectPath },
                    { "displayName", projectRef.ProjectName }
                });
            }
            if (projectPaths.Count > 0)
            {
                customMetadata["projectPaths"] = projectPaths;
            }
        }

        try
        {
            // Mono-specs settings are read from the project path. A missing config is ignored by
            // the catch below, but any other exception propagates out of the action.
            var monoSpecsConfig = await _monoSpecsService.GetConfigAsync(autoTaskContext.ProjectPath);
            if (monoSpecsConfig.IsMonoSpecs)
            {
                customMetadata["isMonoSpecs"] = true;
                customMetadata["monoSpecsRepositories"] = monoSpecsConfig.Repositories.Select(repo => new Dictionary<string, object>
                {
                    { "path", repo.Path },
                    { "displayName", repo.DisplayName },
                    { "type", repo.Type },
                    { "icon", repo.Icon }
                }).ToList();
            }
        }
        catch (MonoSpecsConfigNotFoundException)
        {
            // No mono-specs config, that's okay for regular prompts
        }

        string prompt;
        if (isUserPresetScenario)
        {
            // The null-forgiving operator holds because blank user-preset messages were already
            // rejected.
            prompt = request.Message!;
        }
        else
        {
            // The template is rendered with customMetadata, and an empty result is treated as an
            // unknown prompt id.
            var rendered = await _promptProvider.GetPromptByIdAsync(request.PromptId, customMetadata);
            if (string.IsNullOrEmpty(rendered))
            {
                return BadRequest(new { error = $"Prompt template with ID '{request.PromptId}' not found" });
            }

            // When a message exists and no auto-compose context was parsed, the message replaces
            // the rendered text. Rendering still runs first, so an unknown prompt id is still
            // rejected. For example, message "fix tests" with a regular prompt id sends "fix
            // tests".
            var prependUserMessage = !string.IsNullOrEmpty(request.Message) && autoComposeRuntimeContext == null;
            prompt = prependUserMessage ? request.Message! : rendered;
        }

        if (!string.IsNullOrEmpty(request.RepositoryPath))
        {
            workingDirectory = autoTaskContext.WorkingDirectory;
        }

        // This dictionary is the metadata stored on the session, separate from the template values
        // above.
        var metadata = new Dictionary<string, object>
        {
            { "promptId", request.PromptId },
        };

        metadata["autoTaskScriptKey"] = autoTaskDungeonResolution.ScriptKey;
        if (!string.IsNullOrWhiteSpace(repositoryPath))
        {
            metadata["autoTaskResolvedRepositoryPath"] = repositoryPath;
        }
        metadata["autoTaskSelectionSource"] = autoTaskDungeonResolution.SelectionSource;
        if (!string.IsNullOrWhiteSpace(autoTaskDungeonResolution.HeroName))
        {
            metadata["autoTaskHeroName"] = autoTaskDungeonResolution.HeroName;
        }
        if (autoComposeRuntimeContext?.GitProfile is not null)
        {
            metadata["autoTaskGitProfileName"] = autoComposeRuntimeContext.GitProfile.Name;
            metadata["autoTaskGitProfileEmail"] = autoComposeRuntimeContext.GitProfile.Email;
        }

        if (isUserPresetScenario && !string.IsNullOrEmpty(request.PresetId))
        {
            metadata["presetId"] = request.PresetId;
        }

        // After serialization, the dispatch metadata is upserted with lifecycle state "queued" and
        // the working directory as its project path.
        var metadataJson = JsonSerializer.Serialize(metadata);
        metadataJson = AutoTaskDispatchMetadata.Upsert(
            metadataJson,
            lifecycleState: "queued",
            promptId: request.PromptId,
            repositoryPath: repositoryPath,
            projectPath: workingDirectory);
        // A chat binding is recorded only when resolution produced a hero id.
        if (!string.IsNullOrWhiteSpace(autoTaskDungeonResolution.HeroId))
        {
            metadataJson = UpsertChatBindingMetadata(
                metadataJson,
                autoTaskDungeonResolution.HeroId);
        }

        // The Automation session is created before dispatch, so it exists even if the initial
        // message below fails.
        var autoTaskSession = await CreateSessionThroughManagerAsync(BuildSessionCreateCommand(
            request.ProjectId,
            request.Title,
            SessionType.Automation,
            metadataJson: metadataJson,
            workingDirectory: workingDirectory));
        var creation = autoTaskSession;
        var sessionId = creation.SessionId;
        // The initial command carries the final prompt together with the resolved hero and
        // executor, so the session grain can dispatch without re-resolving them.
        var autoTaskInitialCommand = new AutoTaskInitialMessageCommand
        {
            SessionId = sessionId,
            Content = prompt,
            HeroId = autoTaskDungeonResolution.HeroId,
            ExecutorType = autoTaskDungeonResolution.DefaultExecutorType,
            PromptId = request.PromptId,
            RepositoryPath = repositoryPath,
            WorkingDirectory = workingDirectory
        };

        try
        {
            await _grainFactory.GetSessionGrain(sessionId).SendAutoTaskInitialMessageAsync(autoTaskInitialCommand);
            _logger.LogInformation(
                "Queued auto-task session {SessionId}. PromptId={PromptId} RepositoryPath={RepositoryPath} WorkingDirectory={WorkingDirectory} ScriptKey={ScriptKey}",
                sessionId.Value,
                request.PromptId,
                repositoryPath ?? "(project-root)",
                workingDirectory,
                autoTaskDungeonResolution.ScriptKey);
        }
        catch (Exception ex)
        {
            _logger.LogError(
                ex,
                "Failed to queue auto-task initial dispatch for session {SessionId}. RepositoryPath={RepositoryPath} WorkingDirectory={WorkingDirectory} ScriptKey={ScriptKey}",
                sessionId.Value,
                repositoryPath ?? "(project-root)",
                workingDirectory,
                autoTaskDungeonResolution.ScriptKey);

            // On any dispatch exception, the session is marked failed and the updated creation
            // result replaces the original one in the response.
            var failedCreation = await MarkAutoTaskDispatchFailedAsync(
                creation,
                request.PromptId,
                repositoryPath,
                workingDirectory,
                ex.Message);

            creation = failedCreation;
        }

        // The hero is read back from the session grain so the response reports the executor
        // actually bound to the session. A null hero leaves the executor type null.
        var createdSession = await _grainFactory.GetSessionGrain(sessionId).GetChatHeroAsync();

        // The response is 200 OK even after a failed dispatch, and the failure is visible through
        // the replaced creation result.
        return Ok(BuildCreateSessionResponse(
            creation,
            resolvedExecutorType: createdSession?.ExecutorType,
            pcodeChatHero: createdSession));
    }
}

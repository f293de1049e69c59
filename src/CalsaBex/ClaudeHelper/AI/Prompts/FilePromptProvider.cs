/*
 * Builds finished prompt text for each workflow scenario: every public method gathers its inputs
 * into a string-keyed parameter dictionary and passes it with a scenario and locale to
 * GetPromptWithParametersAsync. That helper loads the template through the prompt loader,
 * validates the parameters when the options ask for it, fills the template, and for four OpenSpec
 * scenarios puts a locale-specific input summary in front of the result. For the explore and
 * archive methods, a parsed MonoSpecs configuration at the project path overrides default flags.
 * For archive, a co-author signature resolved through the git client is added. GetPromptByIdAsync
 * skips validation and the prefix and fills a template chosen by a "scenario.locale" string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using CalsaBex.ClaudeHelper.Prompts;
using CalsaBex.ClaudeHelper.Prompts.Configuration;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Models.MonoSpecs;
using TallaTia.Libs.Git;

namespace CalsaBex.ClaudeHelper.AI.Prompts
{
    /// <summary>
    /// Prompt provider that loads prompts from file system and loader.
    /// </summary>
    internal class FilePromptProvider : IPromptProvider
    {
        /// <summary>
        /// Receives warnings for missing templates, blank locales and failed validation, plus debug
        /// and info traces.
        /// </summary>
        private readonly ILogger<FilePromptProvider> _logger;
        /// <summary>
        /// Source of templates, looked up by scenario and locale; a null result means no template
        /// exists for that pair.
        /// </summary>
        private readonly IPromptLoader _promptLoader;
        /// <summary>
        /// Read for DefaultLocale, StrictMode, EnableCompletenessValidation and ValidationMode,
        /// which together decide the fallback locale and whether validation runs and throws.
        /// </summary>
        private readonly PromptOptions _options;
        /// <summary>
        /// Consulted only by the explore and archive methods, and only when a non-blank project
        /// path is given.
        /// </summary>
        private readonly MonoSpecsConfigParser _monoSpecsConfigParser;
        /// <summary>
        /// Used only to resolve the co-author signature for the archive prompt.
        /// </summary>
        private readonly IGitClient _gitClient;
        /// <summary>
        /// Produces default planning-direction text when a caller passes null instructions.
        /// </summary>
        private readonly PlanningDirectionInstructionRenderer _planningDirectionInstructionRenderer;

        /// <summary>
        /// The git client is optional and every other dependency is required; a null required
        /// argument throws ArgumentNullException before the provider can be used.
        /// </summary>
        public FilePromptProvider(
            ILogger<FilePromptProvider> logger,
            IPromptLoader promptLoader,
            IOptions<PromptOptions> options,
            MonoSpecsConfigParser monoSpecsConfigParser,
            PlanningDirectionInstructionRenderer planningDirectionInstructionRenderer,
            IGitClient gitClient = null)
        {
            // A null git client is replaced with one built from default options, so the archive
            // path always has a client.
            _gitClient = gitClient ?? new GitClient(new GitClientOptions());
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _promptLoader = promptLoader ?? throw new ArgumentNullException(nameof(promptLoader));
            // Unwraps the options once, so later changes to the IOptions wrapper are not seen; a
            // null wrapper and a null Value both throw.
            _options = options?.Value ?? throw new ArgumentNullException(nameof(options));
            _monoSpecsConfigParser = monoSpecsConfigParser ?? throw new ArgumentNullException(nameof(monoSpecsConfigParser));
            _planningDirectionInstructionRenderer = planningDirectionInstructionRenderer ?? throw new ArgumentNullException(nameof(planningDirectionInstructionRenderer));
        }

        public async Task<string?> GetProposalOptimizationBundlePromptAsync(
            string title,
            string description,
            string locale = "zh-CN",
            bool isDefaultTitle = false,
            string? optimizationDirection = null,
            ProposalOptimizationScenarioSettingsDto? scenarioSettings = null,
            IReadOnlyList<CalsaBex.Application.DTOs.ResolvedSessionImageDto>? imageContexts = null,
            CancellationToken cancellationToken = default)
        {
            // hasCustomTitle is the negation of isDefaultTitle, and outputLanguage repeats the
            // locale so the template can name the language it should answer in.
            var parameters = new Dictionary<string, object>
            {
                { "title", title },
                { "description", description },
                { "hasCustomTitle", !isDefaultTitle },
                { "outputLanguage", locale }
            };

            // A blank direction leaves the key absent rather than empty, so the template can tell
            // "no direction" apart from a given one; a non-blank value is trimmed, e.g. "  shorter
            // " becomes "shorter".
            if (!string.IsNullOrWhiteSpace(optimizationDirection))
            {
                parameters["optimizationDirection"] = optimizationDirection.Trim();
            }

            if (scenarioSettings != null)
            {
                parameters["scenarioSettings"] = scenarioSettings;
            }

            // The null-conditional comparison is false for both a null list and an empty list, so
            // the key is added only when there is at least one image.
            if (imageContexts?.Count > 0)
            {
                parameters["imageContexts"] = CreateImageContextTemplateModel(imageContexts);
            }

            return await GetPromptWithParametersAsync(
                PromptScenario.OptimizeProposalBundle,
                locale,
                cancellationToken,
                parameters);
        }

        /// <summary>
        /// Flattens each image into a dictionary the template engine can read. A blank FileName
        /// falls back to the ImageId and a blank ContentType falls back to
        /// "application/octet-stream". For example, an image with ImageId "img1", FileName "" and
        /// ContentType null yields FileName "img1" and ContentType "application/octet-stream".
        /// Order follows the input list.
        /// </summary>
        private static List<Dictionary<string, object>> CreateImageContextTemplateModel(
            IReadOnlyList<CalsaBex.Application.DTOs.ResolvedSessionImageDto> imageContexts)
        {
            return imageContexts
                .Select(image => new Dictionary<string, object>
                {
                    ["SessionId"] = image.SessionId,
                    ["ImageId"] = image.ImageId,
                    ["CalreroImageUrl"] = image.CalreroImageUrl,
                    ["FileName"] = string.IsNullOrWhiteSpace(image.FileName)
                        ? image.ImageId
                        : image.FileName,
                    ["ContentType"] = string.IsNullOrWhiteSpace(image.ContentType)
                        ? "application/octet-stream"
                        : image.ContentType,
                    ["StoragePath"] = image.StoragePath
                })
                .ToList();
        }

        /// <summary>
        /// Passes the three values through unchanged, with no trimming and no null handling.
        /// </summary>
        public async Task<string?> GetSessionAnnotationProcessingPromptAsync(
            string sessionId,
            string proposalName,
            string annotations,
            string locale = "zh-CN",
            System.Threading.CancellationToken cancellationToken = default)
        {
            var parameters = new Dictionary<string, object>
            {
                { "sessionId", sessionId },
                { "proposalName", proposalName },
                { "annotations", annotations }
            };

            return await GetPromptWithParametersAsync(
                PromptScenario.SessionAnnotationProcessing,
                locale,
                cancellationToken,
                parameters);
        }

        /// <summary>
        /// Unlike the other scenario methods, a missing template here is not returned as null; the
        /// method throws, so callers always get a string.
        /// </summary>
        public async Task<string> GetAutoComposeCommitPromptAsync(
            string fileChangesXml,
            string projectPath,
            string locale = "en-US",
            System.Threading.CancellationToken cancellationToken = default)
        {
            var parameters = new Dictionary<string, object>
            {
                { "fileChanges", fileChangesXml },
                { "projectPath", projectPath }
            };

            var result = await GetPromptWithParametersAsync(
                PromptScenario.AutoComposeCommit,
                locale,
                cancellationToken,
                parameters);

            // GetPromptWithParametersAsync returns null only when the loader has no template for
            // the scenario and locale.
            if (result == null)
            {
                throw new InvalidOperationException($"Failed to load auto compose commit prompt for locale '{locale}'");
            }

            return result;
        }

        /// <summary>
        /// scenarioSettings is added only when non-null, so templates should treat the key as
        /// optional.
        /// </summary>
        public async Task<string?> GetConversationTitleOptimizationPromptAsync(
            string currentTitle,
            string firstUserMessage,
            ProposalOptimizationScenarioSettingsDto? scenarioSettings = null,
            string locale = "en-US",
            CancellationToken cancellationToken = default)
        {
            var parameters = new Dictionary<string, object>
            {
                { "currentTitle", currentTitle },
                { "firstUserMessage", firstUserMessage }
            };

            if (scenarioSettings != null)
            {
                parameters["scenarioSettings"] = scenarioSettings;
            }

            return await GetPromptWithParametersAsync(
                PromptScenario.ConversationTitleOptimization,
                locale,
                cancellationToken,
                parameters);
        }

        public async Task<string?> GetSmartScopeSelectionPromptAsync(
            string requestText,
            IReadOnlyList<CalsaBex.Application.Contracts.Dto.ScopeSuggestion.ScopeCandidateDto> candidates,
            ProposalOptimizationScenarioSettingsDto? scenarioSettings = null,
            string locale = "en-US",
            CancellationToken cancellationToken = default)
        {
            // A null candidate list becomes empty. Every string field is trimmed and null becomes
            // empty. canEdit is the string "true" or "false" rather than a bool. Keywords are
            // joined with ", ", so ["auth", "login"] becomes "auth, login" and null becomes "".
            var flatCandidates = (candidates ?? Array.Empty<CalsaBex.Application.Contracts.Dto.ScopeSuggestion.ScopeCandidateDto>())
                .Select(candidate => new Dictionary<string, object>
                {
                    ["kind"] = candidate.Kind?.Trim() ?? string.Empty,
                    ["id"] = candidate.Id?.Trim() ?? string.Empty,
                    ["name"] = candidate.Name?.Trim() ?? string.Empty,
                    ["path"] = candidate.Path?.Trim() ?? string.Empty,
                    ["canEdit"] = candidate.CanEdit ? "true" : "false",
                    ["hint"] = candidate.Hint?.Trim() ?? string.Empty,
                    ["keywords"] = string.Join(", ", candidate.Keywords ?? new List<string>()),
                    ["avoid"] = candidate.Avoid?.Trim() ?? string.Empty,
                    ["ownerProjectName"] = candidate.OwnerProjectName?.Trim() ?? string.Empty
                })
                .ToList();

            // A null request becomes an empty string rather than a missing key, so the template
            // always receives both entries.
            var parameters = new Dictionary<string, object>
            {
                ["requestText"] = requestText?.Trim() ?? string.Empty,
                ["candidates"] = flatCandidates
            };

            if (scenarioSettings != null)
            {
                parameters["scenarioSettings"] = scenarioSettings;
            }

            return await GetPromptWithParametersAsync(
                PromptScenario.SmartScopeSelection,
                locale,
                cancellationToken,
                parameters);
        }

        public async Task<string?> GetConvertToProposalCalreroSkillPromptAsync(
            string sessionTitle,
            string projectId,
            string locale = "en-US",
            CancellationToken cancellationToken = default)
        {
            // Both values are trimmed, and null becomes empty, so the keys are always present.
            var parameters = new Dictionary<string, object>
            {
                ["sessionTitle"] = sessionTitle?.Trim() ?? string.Empty,
                ["projectId"] = projectId?.Trim() ?? string.Empty
            };

            return await GetPromptWithParametersAsync(
                PromptScenario.ConvertToProposalCalreroSkill,
                locale,
                cancellationToken,
                parameters);
        }

        /// <summary>
        /// The prompt can change depending on whether projectPath points at a MonoSpecs setup.
        /// </summary>
        public async Task<string?> GetOpenspecV1ExplorePromptAsync(
            string? projectPath = null,
            string locale = "en-US",
            string? planningDirectionInstructions = null,
            string proposalContentLanguage = "en-US",
            string? repositoryScopeInstructions = null,
            bool omitNonInteractiveHints = false,
            CancellationToken cancellationToken = default)
        {
            // isMonoSpecs and repoDir are seeded with defaults so the template always receives
            // them; they change only when a MonoSpecs configuration is detected below.
            var parameters = new Dictionary<string, object>
            {
                { "isMonoSpecs", false },
                { "repoDir", string.Empty },
                { "planningDirectionInstructions", ResolvePlanningDirectionInstructions(locale, planningDirectionInstructions) },
                { "proposalContentLanguage", proposalContentLanguage }
            };

            // The two helpers add their keys only when there is something to say, so templates see
            // the keys as absent by default.
            AddRepositoryScopeInstructions(parameters, repositoryScopeInstructions);
            AddOmitNonInteractiveHints(parameters, omitNonInteractiveHints);

            // MonoSpecs-related parameters
            if (!string.IsNullOrWhiteSpace(projectPath))
            {
                // The third element of the parse result is discarded; only a true flag together
                // with a non-null config counts as detection.
                var (isMonoSpecsTyped, configTyped, _) = await _monoSpecsConfigParser.TryParseAsync(projectPath);
                if (isMonoSpecsTyped && configTyped != null)
                {
                    // Convert string values to expected types (true/false, not "true"/"false")
                    parameters["isMonoSpecs"] = true;
                    // A config without RepoDir falls back to "repos". The log line that follows
                    // records the raw RepoDir, which may be null even though "repos" was stored.
                    parameters["repoDir"] = configTyped.RepoDir ?? "repos";
                    _logger.LogInformation("MonoSpecs detected for project path '{ProjectPath}'. RepoDir: {RepoDir}", projectPath, configTyped.RepoDir);
                }
            }

            return await GetPromptWithParametersAsync(
                PromptScenario.OpenspecV1Explore,
                locale,
                cancellationToken,
                parameters);
        }

        /// <summary>
        /// changeName is always present but empty, while changeDescription appears only when it is
        /// non-blank.
        /// </summary>
        public async Task<string?> GetOpenspecV1NewPromptAsync(
            string? changeDescription = null,
            string locale = "en-US",
            string? planningDirectionInstructions = null,
            CancellationToken cancellationToken = default)
        {
            // Use a special changeName that instructs Claude to ask for change name first
            var parameters = new Dictionary<string, object>
            {
                { "changeName", string.Empty },
                { "planningDirectionInstructions", ResolvePlanningDirectionInstructions(locale, planningDirectionInstructions) }
            };

            // The description is stored untrimmed.
            if (!string.IsNullOrWhiteSpace(changeDescription))
            {
                parameters["changeDescription"] = changeDescription;
            }

            return await GetPromptWithParametersAsync(
                PromptScenario.OpenspecV1New,
                locale,
                cancellationToken,
                parameters);
        }

        /// <summary>
        /// Unlike GetOpenspecV1NewPromptAsync, this overload requires a real change name and always
        /// sends a description key.
        /// </summary>
        public async Task<string?> GetOpenspecV1NewWithNamePromptAsync(
            string changeName,
            string changeDescription,
            string locale = "en-US",
            string? planningDirectionInstructions = null,
            string proposalContentLanguage = "en-US",
            string? repositoryScopeInstructions = null,
            bool omitNonInteractiveHints = false,
            CancellationToken cancellationToken = default)
        {
            // A null, empty or whitespace name logs a warning and then throws ArgumentException
            // before any template lookup.
            if (string.IsNullOrWhiteSpace(changeName))
            {
                _logger.LogWarning("changeName parameter is required for GetOpenspecV1NewWithNamePromptAsync");
                throw new ArgumentException("changeName cannot be null or empty", nameof(changeName));
            }

            // A null description becomes empty so the key is always present;
            // proposalContentLanguage is passed exactly as received.
            var parameters = new Dictionary<string, object>
            {
                { "changeName", changeName },
                { "changeDescription", changeDescription ?? string.Empty },
                { "planningDirectionInstructions", ResolvePlanningDirectionInstructions(locale, planningDirectionInstructions) },
                { "proposalContentLanguage", proposalContentLanguage }
            };

            AddRepositoryScopeInstructions(parameters, repositoryScopeInstructions);
            AddOmitNonInteractiveHints(parameters, omitNonInteractiveHints);

            // Note: targetRepositories is intentionally NOT added to the prompt context
            // Use GetOpenspecV1NewWithRepositoriesPromptAsync() if you need AI to generate multi-repo structure
            _logger.LogInformation("Getting OpenSpec V1 new prompt with name '{ChangeName}' and locale '{Locale}'",
                changeName, locale);

            return await GetPromptWithParametersAsync(
                PromptScenario.OpenspecV1New,
                locale,
                cancellationToken,
                parameters);
        }

        /// <summary>
        /// A null changeName becomes empty, so the "apply" prefix still prints its Change Name
        /// line, with nothing after the label.
        /// </summary>
        public async Task<string?> GetOpenspecV1ApplyPromptAsync(
            string changeName,
            string locale = "en-US",
            bool omitNonInteractiveHints = false,
            CancellationToken cancellationToken = default)
        {
            var parameters = new Dictionary<string, object>
            {
                { "changeName", changeName ?? string.Empty }
            };
            AddOmitNonInteractiveHints(parameters, omitNonInteractiveHints);

            return await GetPromptWithParametersAsync(
                PromptScenario.OpenspecV1Apply,
                locale,
                cancellationToken,
                parameters);
        }

        /// <summary>
        /// Both change inputs are optional here; blank values leave their keys out, so the template
        /// and the "ff" prefix fall back to empty text.
        /// </summary>
        public async Task<string?> GetOpenspecV1FfPromptAsync(
            string? changeName,
            string? changeDescription,
            string locale = "en-US",
            string? planningDirectionInstructions = null,
            string proposalContentLanguage = "en-US",
            string? repositoryScopeInstructions = null,
            bool omitNonInteractiveHints = false,
            CancellationToken cancellationToken = default)
        {
            var parameters = new Dictionary<string, object>
            {
                { "planningDirectionInstructions", ResolvePlanningDirectionInstructions(locale, planningDirectionInstructions) },
                { "proposalContentLanguage", proposalContentLanguage }
            };

            AddRepositoryScopeInstructions(parameters, repositoryScopeInstructions);
            AddOmitNonInteractiveHints(parameters, omitNonInteractiveHints);

            if (!string.IsNullOrWhiteSpace(changeName))
            {
                parameters["changeName"] = changeName;
            }

            if (!string.IsNullOrWhiteSpace(changeDescription))
            {
                parameters["changeDescription"] = changeDescription;
            }

            // A missing template yields an empty string here instead of null.
            return await GetPromptWithParametersAsync(
                PromptScenario.OpenspecV1Ff,
                locale,
                cancellationToken,
                parameters) ?? string.Empty;
        }

        /// <summary>
        /// Only null triggers the default: an empty or whitespace string from the caller is kept as
        /// given. The default renders the standard planning-direction states in the requested
        /// locale.
        /// </summary>
        private string ResolvePlanningDirectionInstructions(string locale, string? planningDirectionInstructions)
        {
            return planningDirectionInstructions
                ?? _planningDirectionInstructionRenderer.Render(ProposalPlanningDirections.CreateDefaultStates(), locale);
        }

        /// <summary>
        /// Writes the key only for non-blank input, overwriting any earlier value under the same
        /// key.
        /// </summary>
        private static void AddRepositoryScopeInstructions(
            IDictionary<string, object> parameters,
            string? repositoryScopeInstructions)
        {
            if (!string.IsNullOrWhiteSpace(repositoryScopeInstructions))
            {
                parameters["repositoryScopeInstructions"] = repositoryScopeInstructions;
            }
        }

        /// <summary>
        /// A false flag adds nothing, so the key is either true or absent, never false.
        /// </summary>
        private static void AddOmitNonInteractiveHints(
            IDictionary<string, object> parameters,
            bool omitNonInteractiveHints)
        {
            if (omitNonInteractiveHints)
            {
                parameters["omitNonInteractiveHints"] = true;
            }
        }

        /// <summary>
        /// The co-author signature is resolved before the parameters are built, even when
        /// projectPath is null, and its fields go into the template as four separate keys.
        /// </summary>
        public async Task<string?> GetOpenspecV1ArchivePromptAsync(
            string changeName,
            string locale = "en-US",
            string? projectPath = null,
            CancellationToken cancellationToken = default)
        {
            var coAuthorSignature = await CalsaBex.ClaudeHelper.Utils.CoAuthorSignatureResolver.ResolveAsync(_gitClient, projectPath, cancellationToken);
            // isMonoSpecs, commitWhenArchive and monospecsRepoPath start as non-MonoSpecs defaults
            // so the template always receives them.
            var parameters = new Dictionary<string, object>
            {
                { "changeName", changeName ?? string.Empty },
                { "isMonoSpecs", false },
                { "commitWhenArchive", false },
                { "monospecsRepoPath", string.Empty },
                { "coAuthoredByName", coAuthorSignature.Name },
                { "coAuthoredByEmail", coAuthorSignature.Email },
                { "coAuthoredByTrailer", coAuthorSignature.Trailer },
                { "coAuthoredBySource", coAuthorSignature.Source }
            };

            // MonoSpecs-related parameters - parse from project path
            if (!string.IsNullOrWhiteSpace(projectPath))
            {
                var (isMonoSpecsTyped, configTyped, _) = await _monoSpecsConfigParser.TryParseAsync(projectPath);
                if (isMonoSpecsTyped && configTyped != null)
                {
                    // Convert string values to expected types (true/false, not "true"/"false")
                    parameters["isMonoSpecs"] = true;
                    // commitWhenArchive comes from the parsed config, and monospecsRepoPath is the
                    // caller's path as given, not a path derived from the config.
                    parameters["commitWhenArchive"] = configTyped.CommitWhenArchive;
                    parameters["monospecsRepoPath"] = projectPath; // Pass the actual project path
                    _logger.LogInformation("MonoSpecs detected for project path '{ProjectPath}'. CommitWhenArchive: {CommitWhenArchive}", projectPath, configTyped.CommitWhenArchive);
                }
            }

            return await GetPromptWithParametersAsync(
                PromptScenario.OpenspecV1Archive,
                locale,
                cancellationToken,
                parameters);
        }

        /// <summary>
        /// 获取 OpenSpec V1 命令的前缀参数描述
        /// 这些前缀格式与 Claude/Cline 的运行时输出保持一致
        /// </summary>
        /// <param name="scenario">提示场景标识符</param>
        /// <param name="locale">语言区域设置</param>
        /// <param name="parameters">提示参数字典</param>
        /// <returns>格式化的前缀字符串，如果场景不需要前缀则返回 null</returns>
        private string? GetOpenspecV1Prefix(
            PromptScenario scenario,
            string locale,
            Dictionary<string, object> parameters)
        {
            // Scenarios without a prefix key get no prefix at all, so their filled template is
            // returned without a prefix.
            var prefixKey = GetPrefixKey(scenario);
            if (prefixKey == null)
            {
                return null;
            }

            // Any locale starting with "zh-", in any case, selects the Chinese text; "zh-CN" and
            // "ZH-tw" match, while a bare "zh" or any other locale gets English.
            var isChinese = locale.StartsWith("zh-", StringComparison.OrdinalIgnoreCase);

            // 根据命令类型生成对应的前缀
            return prefixKey switch
            {
                "new" => isChinese
                    ? $"**输入**：当前流程上下文提供变更名称（kebab-case）或用户想要构建的内容描述。\n\n**变更名称**：{GetValue(parameters, "changeName")}\n**变更描述**：{GetValue(parameters, "changeDescription")}"
                    : $"**Input**: The workflow context provides the change name (kebab-case), OR a description of what the user wants to build.\n\n**Change Name**: {GetValue(parameters, "changeName")}\n**Change Description**: {GetValue(parameters, "changeDescription")}",

                "continue" => isChinese
                    ? $"**输入**：可选地指定变更名称（例如，`add-auth`）。\n\n**变更名称**：{GetValue(parameters, "changeName")}\n**工件内容**：{GetValue(parameters, "artifactContent")}"
                    : $"**Input**: Optionally specify a change name (e.g., `add-auth`).\n\n**Change Name**: {GetValue(parameters, "changeName")}\n**Artifact Content**: {GetValue(parameters, "artifactContent")}",

                "apply" => isChinese
                    ? $"**输入**：可选地指定变更名称（例如，`add-auth`）。\n\n**变更名称**：{GetValue(parameters, "changeName")}"
                    : $"**Input**: Optionally specify a change name (e.g., `add-auth`).\n\n**Change Name**: {GetValue(parameters, "changeName")}",

                "ff" => isChinese
                    ? $"**输入**：当前流程上下文提供变更名称（kebab-case）或用户想要构建的内容描述。\n\n**变更名称**：{GetValue(parameters, "changeName")}\n**变更描述**：{GetValue(parameters, "changeDescription")}"
                    : $"**Input**: The workflow context provides the change name (kebab-case), OR a description of what the user wants to build.\n\n**Change Name**: {GetValue(parameters, "changeName")}\n**Change Description**: {GetValue(parameters, "changeDescription")}",

                "sync" => isChinese
                    ? $"**输入**：要同步的变更名称（例如，`add-auth`）。\n\n**变更名称**：{GetValue(parameters, "changeName")}"
                    : $"**Input**: The change name to sync (e.g., `add-auth`).\n\n**Change Name**: {GetValue(parameters, "changeName")}",

                "archive" => isChinese
                    ? $"**输入**：可选地指定变更名称（例如，`add-auth`）。\n\n**变更名称**：{GetValue(parameters, "changeName")}"
                    : $"**Input**: Optionally specify a change name (e.g., `add-auth`).\n\n**Change Name**: {GetValue(parameters, "changeName")}",

                "bulk-archive" => isChinese
                    ? $"**输入**：要归档的变更名称列表（逗号分隔）。\n\n**变更名称列表**：{GetValue(parameters, "changeNames")}"
                    : $"**Input**: The change names to archive (comma-separated).\n\n**Change Names**: {GetValue(parameters, "changeNames")}",

                "verify" => isChinese
                    ? $"**输入**：要验证的变更名称（例如，`add-auth`）。\n\n**变更名称**：{GetValue(parameters, "changeName")}"
                    : $"**Input**: The change name to verify (e.g., `add-auth`).\n\n**Change Name**: {GetValue(parameters, "changeName")}",

                _ => null
            };
        }

        /// <summary>
        /// 将提示场景映射到前缀键
        /// </summary>
        private static string? GetPrefixKey(PromptScenario scenario)
        {
            // Only these four scenarios map to a key, so only the new, apply, ff and archive texts
            // of the prefix switch can be chosen by GetOpenspecV1Prefix.
            return scenario switch
            {
                PromptScenario.OpenspecV1New => "new",
                PromptScenario.OpenspecV1Apply => "apply",
                PromptScenario.OpenspecV1Ff => "ff",
                PromptScenario.OpenspecV1Archive => "archive",
                _ => null
            };
        }

        /// <summary>
        /// 安全地获取字典值，如果值为 null 或空则返回空字符串
        /// </summary>
        private static string GetValue(Dictionary<string, object> parameters, string key)
        {
            // A missing key, a null value or a whitespace-only string all give "", so the prefix
            // prints an empty label instead of "null". Non-string values use ToString, so a bool
            // true prints as "True".
            if (parameters.TryGetValue(key, out var value) && value != null)
            {
                if (value is string stringValue)
                {
                    return string.IsNullOrWhiteSpace(stringValue) ? "" : stringValue;
                }
                return value.ToString() ?? "";
            }
            return "";
        }

        /// <summary>
        /// Helper method to get prompt with parameters
        /// </summary>
        private async Task<string?> GetPromptWithParametersAsync(
            PromptScenario scenario,
            string locale,
            CancellationToken cancellationToken,
            Dictionary<string, object> parameters)
        {
            // Cancellation is checked once, before any work; the steps after it do not observe the
            // token.
            cancellationToken.ThrowIfCancellationRequested();

            // Apply fallback locale if the requested locale is not available
            if (string.IsNullOrWhiteSpace(locale))
            {
                // A blank locale is replaced with the configured default before lookup, and the
                // replacement is also used to choose the prefix language.
                _logger.LogWarning("Locale is null or empty, using default locale '{DefaultLocale}'", _options.DefaultLocale);
                locale = _options.DefaultLocale;
            }

            // A missing template is logged and reported as null; callers decide whether that
            // becomes an exception or an empty string.
            var promptTemplate = _promptLoader.GetPrompt(scenario, locale);
            if (promptTemplate == null)
            {
                _logger.LogWarning("Prompt not found for scenario '{Scenario}', locale '{Locale}'", scenario, locale);
                return null;
            }

            // Validate parameters if strict mode is enabled
            if (_options.StrictMode || _options.EnableCompletenessValidation)
            {
                // Validation runs when either StrictMode or EnableCompletenessValidation is set.
                // ValidationMode alone does not start it; ValidationMode only decides, once
                // validation is running, whether a failure throws.
                var validationResult = promptTemplate.ValidateParameters(parameters);

                if (!validationResult.IsValid)
                {
                    // Outside strict handling, an invalid set of parameters is only logged and the
                    // template is still filled with what was supplied.
                    var errorMessage = $"Parameter validation failed for scenario '{scenario}': {validationResult.GetErrorMessage()}";
                    _logger.LogWarning("{ErrorMessage}", errorMessage);

                    // Throw exception in strict mode
                    if (_options.StrictMode || _options.ValidationMode == PromptValidationMode.Strict)
                    {
                        throw new InvalidOperationException(errorMessage);
                    }
                }

                // Log unexpected parameters
                var unexpectedParameters = GetPrefixKey(scenario) != null
                    ? validationResult.UnexpectedParameters.Where(name => !PrefixParameterNames.Contains(name)).ToList()
                    : validationResult.UnexpectedParameters;

                // For prefixed scenarios, changeName and changeDescription are left out of this
                // debug list because the prefix reads them even when the template does not declare
                // them.
                if (unexpectedParameters.Count > 0)
                {
                    _logger.LogDebug("Unexpected parameters provided for scenario '{Scenario}': {Parameters}",
                        scenario, string.Join(", ", unexpectedParameters));
                }
            }

            // Fill template with provided parameters
            var filledPrompt = promptTemplate.FillTemplate(parameters);

            // 检测并添加前缀参数描述
            // 这使得 API 返回的提示与 Claude/Cline 运行时输出保持一致
            var prefix = GetOpenspecV1Prefix(scenario, locale, parameters);

            // 如果存在前缀，将其添加到提示内容开头
            if (!string.IsNullOrEmpty(prefix))
            {
                // The prefix and the filled template are joined by one blank line, for example
                // "**Change Name**: add-auth" followed by a blank line and the template body.
                filledPrompt = prefix + "\n\n" + filledPrompt;
            }

            // Reached only after a template was found and filled, so it marks a non-null result.
            _logger.LogDebug("Successfully retrieved prompt for scenario '{Scenario}', locale '{Locale}'", scenario, locale);

            // All work above is synchronous; Task.FromResult wraps the finished string to fit the
            // async signature.
            return await Task.FromResult(filledPrompt);
        }

        /// <summary>
        /// Uses the same OpenspecV1New template as the other new-change methods, but sends the
        /// repository list. targetRepositories must not be null, because its Count is read
        /// directly.
        /// </summary>
        public async Task<string?> GetOpenspecV1NewWithRepositoriesPromptAsync(
            string changeName,
            string changeDescription,
            IReadOnlyList<CalsaBex.Models.TargetRepositoryDto> targetRepositories,
            string locale = "en-US",
            CancellationToken cancellationToken = default)
        {
            // Same guard as GetOpenspecV1NewWithNamePromptAsync: a blank name logs a warning and
            // throws before the template lookup.
            if (string.IsNullOrWhiteSpace(changeName))
            {
                _logger.LogWarning("changeName parameter is required for GetOpenspecV1NewWithRepositoriesPromptAsync");
                throw new ArgumentException("changeName cannot be null or empty", nameof(changeName));
            }

            // hasTargetRepositories gives the template an explicit bool next to the list itself,
            // e.g. false for an empty list even though the list key is still present.
            var parameters = new Dictionary<string, object>
            {
                { "changeName", changeName },
                { "changeDescription", changeDescription ?? string.Empty },
                { "hasTargetRepositories", targetRepositories.Count > 0 },
                { "targetRepositories", targetRepositories } // Pass list directly for IF helper to detect as truthy
            };

            // Logs the repository count together with the name and locale so the chosen path can
            // be traced.
            _logger.LogInformation("Getting OpenSpec V1 new prompt with {Count} target repositories for change '{ChangeName}' and locale '{Locale}'",
                targetRepositories.Count, changeName, locale);

            return await GetPromptWithParametersAsync(
                PromptScenario.OpenspecV1New,
                locale,
                cancellationToken,
                parameters);
        }

        /// <summary>
        /// Helper method to get context value from dictionary
        /// </summary>
        private static string? GetContextValue(Dictionary<string, object> context, string key)
        {
            // Returns the value's ToString result, or null for a missing key or null value; unlike
            // GetValue, whitespace is not turned into "".
            if (context.TryGetValue(key, out var value) && value != null)
            {
                return value.ToString();
            }
            return null;
        }

        /// <summary>
        /// Get a prompt by its identifier
        /// </summary>
        /// <param name="promptId">Prompt identifier in format "scenario.locale" (e.g., "OpenspecV1New.zh-CN")</param>
        /// <param name="context">Dynamic template data for filling placeholders</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Filled prompt text or null if not found</returns>
        public async Task<string?> GetPromptByIdAsync(
            string promptId,
            Dictionary<string, object> context,
            CancellationToken cancellationToken = default)
        {
            // Parse promptId to extract scenario and locale
            // Format: "scenario.locale" (e.g., "OpenspecV1New.zh-CN")
            var parts = promptId.Split('.', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            // The split drops empty pieces and trims each one. "OpenspecV1New.zh-CN" gives two
            // parts; "OpenspecV1New" alone gives one and returns null; "a.b.c" uses "a" and "b"
            // and ignores the rest.
            if (parts.Length < 2)
            {
                _logger.LogWarning("Invalid promptId format: '{PromptId}'. Expected 'scenario.locale'", promptId);
                return null;
            }

            // The scenario stays a string and goes to the loader unchecked, so this path does no
            // parameter validation and adds no OpenSpec prefix.
            var scenario = parts[0];
            var locale = parts[1];

            // Apply fallback locale if the requested locale is not available
            if (string.IsNullOrWhiteSpace(locale))
            {
                _logger.LogWarning("Locale is null or empty, using default locale '{DefaultLocale}'", _options.DefaultLocale);
                locale = _options.DefaultLocale;
            }

            _logger.LogInformation("Getting prompt by ID '{PromptId}' parsed as scenario '{Scenario}', locale '{Locale}'", promptId, scenario, locale);

            // Retrieve the prompt template
            var promptTemplate = _promptLoader.GetPrompt(scenario, locale);
            if (promptTemplate == null)
            {
                // Logged with the full ID rather than the parsed parts; the method returns null
                // just as the typed path does.
                _logger.LogWarning("Prompt template with ID '{PromptId}' not found", promptId);
                return null;
            }

            // Fill template with provided context
            var filledPrompt = promptTemplate.FillTemplate(context);

            // The caller's context dictionary is filled as-is, with no defaults added.
            return await Task.FromResult(filledPrompt);
        }

        /// <summary>
        /// Matching is ordinal and case-sensitive, so only these exact spellings are excluded from
        /// the unexpected-parameter log.
        /// </summary>
        private static readonly HashSet<string> PrefixParameterNames = new HashSet<string>(StringComparer.Ordinal)
        {
            "changeName",
            "changeDescription"
        };
    }
}

/*
 * Normalizes the parameter dictionaries of a Hero configuration and moves provider values between
 * the CLI and model parameters and flat "provider.*" additional settings, in both directions. It
 * also enforces per-provider rules: reasoning effort for Codex, permission mode for Claude Code,
 * the Copilot Fusion tier, and credential keys for Junie. It infers CLI and model families from
 * the executor type or from names. It serves achievement data through Orleans grains: daily
 * snapshots, with a backfill of MonoSpecs projects, and achievement event ingestion through the
 * historical timeline grain. Most helpers are static and change the passed configuration in place,
 * replacing whole dictionaries where they normalize.
 */
using Microsoft.Extensions.Logging;
using System.Text.Json;
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.ClaudeHelper.AI.Configuration;
using CalsaBex.DomainServices;
using CalsaBex.Models;
using CalsaBex.Orleans;
using TallaTia.Libs.Providers.Copilot;
using Volo.Abp;
using Volo.Abp.Application.Services;

namespace CalsaBex.Application;

/// <summary>
/// Hero应用服务实现
/// </summary>
public partial class HeroAppService : ApplicationService, IHeroAppService
{
    /// <summary>
    /// Returns a new ordinal-keyed map with trimmed keys and trimmed values. Entries whose key is
    /// blank are dropped; entries whose value is blank are kept with a null value, so the key stays
    /// present.
    /// </summary>
    private static Dictionary<string, string> NormalizeAdditionalSettings(
        Dictionary<string, string>? additionalSettings)
    {
        // Null and empty input both give a fresh empty dictionary, never the caller's instance.
        if (additionalSettings == null || additionalSettings.Count == 0)
        {
            return new Dictionary<string, string>(StringComparer.Ordinal);
        }

        // The ordinal comparer keeps keys that differ only by case as separate entries.
        var normalized = new Dictionary<string, string>(StringComparer.Ordinal);
        foreach (var kvp in additionalSettings)
        {
            // Keys that become equal after trimming collapse into one entry; the one enumerated
            // last wins. For example, " model" and "model" end up as a single "model" entry.
            var key = kvp.Key?.Trim();
            if (string.IsNullOrWhiteSpace(key))
            {
                continue;
            }

            normalized[key] = string.IsNullOrWhiteSpace(kvp.Value) ? null : kvp.Value.Trim();
        }

        return normalized;
    }

    /// <summary>
    /// Same rules as NormalizeAdditionalSettings: trimmed keys, blank keys dropped, blank values
    /// stored as null.
    /// </summary>
    private static Dictionary<string, string> NormalizeParameters(
        Dictionary<string, string>? parameters)
    {
        if (parameters == null || parameters.Count == 0)
        {
            return new Dictionary<string, string>(StringComparer.Ordinal);
        }

        var normalized = new Dictionary<string, string>(StringComparer.Ordinal);
        foreach (var kvp in parameters)
        {
            var key = kvp.Key?.Trim();
            if (string.IsNullOrWhiteSpace(key))
            {
                continue;
            }

            normalized[key] = string.IsNullOrWhiteSpace(kvp.Value) ? null : kvp.Value.Trim();
        }

        return normalized;
    }

    /// <summary>
    /// Cli and Model are dereferenced directly, so both must be non-null here; Style may be null.
    /// </summary>
    private static void NormalizeEquipmentParameters(HeroConfigurationDto configuration)
    {
        configuration.Cli.Parameters = NormalizeParameters(configuration.Cli.Parameters);
        configuration.Model.Parameters = NormalizeParameters(configuration.Model.Parameters);
        if (configuration.Style != null)
        {
            configuration.Style.Parameters = NormalizeParameters(configuration.Style.Parameters);
        }

        var cliParameters = configuration.Cli.Parameters;
        var modelParameters = configuration.Model.Parameters;
        // ContainsKey also counts a key whose value is null. A "model" entry that was blank before
        // normalization therefore still blocks the copy from runtimeModel.
        if (!modelParameters.ContainsKey("model")
            && cliParameters.TryGetValue("runtimeModel", out var runtimeModel)
            && !string.IsNullOrWhiteSpace(runtimeModel))
        {
            modelParameters["model"] = runtimeModel;
        }

        // Copied only when the model side has no entry of its own; a non-blank model-side value
        // always wins over the CLI one.
        if (!modelParameters.ContainsKey("managedRuntimeModel")
            && cliParameters.TryGetValue("managedRuntimeModel", out var managedRuntimeModel)
            && !string.IsNullOrWhiteSpace(managedRuntimeModel))
        {
            modelParameters["managedRuntimeModel"] = managedRuntimeModel;
        }

        // This runs after the copies above, so values read from CLI parameters are taken before
        // any key in ModelOnlyCliParameterKeys is dropped.
        foreach (var key in ModelOnlyCliParameterKeys)
        {
            cliParameters.Remove(key);
        }
    }

    private static void RemoveUnsupportedCliParameters(
        AIProviderType executorType,
        HeroConfigurationDto configuration)
    {
        // Only Claude Code CLI loses permissionMode. HydrateManagedParametersFromProviderOverrides
        // likewise skips provider.permissionMode for this executor.
        if (executorType == AIProviderType.ClaudeCodeCli)
        {
            configuration.Cli.Parameters.Remove("permissionMode");
        }
    }

    private static void ReverseMigrateModelReasoningToAgentSettings(
        AIProviderType executorType,
        HeroConfigurationDto configuration)
    {
        // For any executor other than Codex, the legacy reasoning keys are deleted outright and
        // nothing is written.
        if (executorType != AIProviderType.CodexCli)
        {
            configuration.Model.Parameters.Remove("reasoning");
            configuration.AdditionalSettings.Remove("provider.settings.reasoning");
            return;
        }

        // Sources are tried in priority order: CLI modelReasoningEffort, then
        // provider.settings.modelReasoningEffort. A null from NormalizeOptionalReasoningParameter
        // falls through to the next source.
        var reasoningEffort =
            NormalizeOptionalReasoningParameter(configuration.Cli.Parameters.TryGetValue("modelReasoningEffort", out var cliReasoningEffort)
                ? cliReasoningEffort
                : null)
            ?? NormalizeOptionalReasoningParameter(configuration.AdditionalSettings
                .TryGetValue("provider.settings.modelReasoningEffort", out var settingsReasoningEffort)
                ? settingsReasoningEffort
                : null);
        // The legacy sources, model "reasoning" and then provider.settings.reasoning, are
        // consulted only when neither current source gave a value.
        if (reasoningEffort == null)
        {
            reasoningEffort = NormalizeOptionalReasoningParameter(
                configuration.Model.Parameters.TryGetValue("reasoning", out var modelReasoning)
                    ? modelReasoning
                    : null)
                ?? NormalizeOptionalReasoningParameter(
                    configuration.AdditionalSettings.TryGetValue("provider.settings.reasoning", out var providerReasoning)
                        ? providerReasoning
                        : null);
        }

        // Legacy keys are removed whether or not a value was found, so they never survive this
        // step for Codex.
        configuration.Model.Parameters.Remove("reasoning");
        configuration.AdditionalSettings.Remove("provider.settings.reasoning");
        // When no source yields a value, the existing CLI modelReasoningEffort entry is left
        // untouched rather than cleared.
        if (reasoningEffort == null)
        {
            return;
        }

        // Example: CLI has no effort, and the model "reasoning" is "high". The normalized form of
        // "high" is stored under CLI modelReasoningEffort, and "reasoning" is removed.
        configuration.Cli.Parameters["modelReasoningEffort"] = reasoningEffort;
    }

    private static void HydrateManagedParametersFromProviderOverrides(
        AIProviderType executorType,
        HeroConfigurationDto configuration)
    {
        // The settings dictionary is replaced with its normalized copy, so later lookups see
        // trimmed keys and null for blank values.
        configuration.AdditionalSettings = NormalizeAdditionalSettings(configuration.AdditionalSettings);

        // Fill-only rule, used throughout this method: a settings value is copied into a parameter
        // only when the parameter is missing or blank. Values already in the parameters always
        // win.
        if (configuration.AdditionalSettings.TryGetValue("provider.executablePath", out var binary)
            && !string.IsNullOrWhiteSpace(binary)
            && (!configuration.Cli.Parameters.TryGetValue("binary", out var existingBinary)
                || string.IsNullOrWhiteSpace(existingBinary)))
        {
            configuration.Cli.Parameters["binary"] = binary.Trim();
        }

        // Claude Code is excluded, which matches RemoveUnsupportedCliParameters removing
        // permissionMode for that executor.
        if (executorType != AIProviderType.ClaudeCodeCli
            && configuration.AdditionalSettings.TryGetValue("provider.permissionMode", out var topLevelPermissionMode)
            && !string.IsNullOrWhiteSpace(topLevelPermissionMode)
            && (!configuration.Cli.Parameters.TryGetValue("permissionMode", out var existingPermissionMode)
                || string.IsNullOrWhiteSpace(existingPermissionMode)))
        {
            configuration.Cli.Parameters["permissionMode"] = topLevelPermissionMode.Trim();
        }

        // Each managed CLI key k is filled from "provider.settings.k". "binary" is skipped here
        // because it comes from provider.executablePath above.
        if (ManagedCliParameterKeysByProvider.TryGetValue(executorType, out var cliKeys))
        {
            foreach (var key in cliKeys)
            {
                if (string.Equals(key, "binary", StringComparison.Ordinal)
                    || (configuration.Cli.Parameters.TryGetValue(key, out var existingCliValue)
                        && !string.IsNullOrWhiteSpace(existingCliValue))
                    || !configuration.AdditionalSettings.TryGetValue($"provider.settings.{key}", out var value)
                    || string.IsNullOrWhiteSpace(value))
                {
                    continue;
                }

                configuration.Cli.Parameters[key] = value.Trim();
            }
        }

        // provider.model maps to the model "model" parameter under the same fill-only rule.
        if (configuration.AdditionalSettings.TryGetValue("provider.model", out var model)
            && !string.IsNullOrWhiteSpace(model)
            && (!configuration.Model.Parameters.TryGetValue("model", out var existingModel)
                || string.IsNullOrWhiteSpace(existingModel)))
        {
            configuration.Model.Parameters["model"] = model.Trim();
        }

        if (ManagedModelParameterKeysByProvider.TryGetValue(executorType, out var modelKeys))
        {
            foreach (var key in modelKeys)
            {
                // "model" is skipped because it was already filled from provider.model.
                if (string.Equals(key, "model", StringComparison.Ordinal)
                    || (configuration.Model.Parameters.TryGetValue(key, out var existingModelValue)
                        && !string.IsNullOrWhiteSpace(existingModelValue))
                    || !configuration.AdditionalSettings.TryGetValue($"provider.settings.{key}", out var value)
                    || string.IsNullOrWhiteSpace(value))
                {
                    continue;
                }

                configuration.Model.Parameters[key] = value.Trim();
            }
        }
    }

    /// <summary>
    /// The reverse of HydrateManagedParametersFromProviderOverrides. Unmanaged extras come from the
    /// persisted and incoming settings; provider override keys are then rebuilt from the
    /// configuration's current parameters. Keys that IsProviderOverrideKey flags are not carried
    /// over from either source.
    /// </summary>
    private static Dictionary<string, string> BuildAdditionalSettings(
        AIProviderType executorType,
        IReadOnlyDictionary<string, string>? persistedAdditionalSettings,
        Dictionary<string, string>? incomingAdditionalSettings,
        HeroConfigurationDto configuration)
    {
        var mergedSettings = new Dictionary<string, string>(StringComparer.Ordinal);
        // The persisted map is copied before normalization, so the caller's read-only data is
        // never changed.
        var persisted = NormalizeAdditionalSettings(persistedAdditionalSettings == null
            ? null
            : new Dictionary<string, string>(persistedAdditionalSettings, StringComparer.Ordinal));
        var incoming = NormalizeAdditionalSettings(incomingAdditionalSettings);
        // Only the persisted side is stripped of Junie credential keys here.
        if (executorType == AIProviderType.JunieCli)
        {
            RemoveJunieCredentialSettings(persisted);
        }

        // Preserve arbitrary extras from the persisted settings first.
        foreach (var kvp in StripProviderOverrideKeys(persisted))
        {
            mergedSettings[kvp.Key] = kvp.Value;
        }

        // Incoming extras take precedence over persisted ones (unknown fields only).
        foreach (var kvp in StripProviderOverrideKeys(incoming))
        {
            mergedSettings[kvp.Key] = kvp.Value;
        }

        // Managed values are written after the extras, so they overwrite any extra with the same
        // key. Blank parameters produce no setting.
        if (ManagedCliParameterKeysByProvider.TryGetValue(executorType, out var cliKeys))
        {
            foreach (var key in cliKeys)
            {
                if (!configuration.Cli.Parameters.TryGetValue(key, out var value)
                    || string.IsNullOrWhiteSpace(value))
                {
                    continue;
                }

                // Example: CLI binary "/opt/tool " becomes provider.executablePath "/opt/tool",
                // and a managed CLI key "foo" becomes "provider.settings.foo".
                if (string.Equals(key, "binary", StringComparison.Ordinal))
                {
                    mergedSettings["provider.executablePath"] = value.Trim();
                }
                else if (string.Equals(key, "permissionMode", StringComparison.Ordinal))
                {
                    mergedSettings["provider.permissionMode"] = value.Trim();
                }
                else
                {
                    mergedSettings[$"provider.settings.{key}"] = value.Trim();
                }
            }
        }

        if (ManagedModelParameterKeysByProvider.TryGetValue(executorType, out var modelKeys))
        {
            foreach (var key in modelKeys)
            {
                if (!configuration.Model.Parameters.TryGetValue(key, out var value)
                    || string.IsNullOrWhiteSpace(value))
                {
                    continue;
                }

                // The model "model" key becomes provider.model; other managed model keys use the
                // "provider.settings." prefix, like CLI keys.
                if (string.Equals(key, "model", StringComparison.Ordinal))
                {
                    mergedSettings["provider.model"] = value.Trim();
                }
                else
                {
                    mergedSettings[$"provider.settings.{key}"] = value.Trim();
                }
            }
        }

        return NormalizeAdditionalSettings(mergedSettings);
    }

    /// <summary>
    /// An empty input is returned as the same instance; otherwise a new ordinal dictionary holds
    /// every pair whose key is not a provider override key.
    /// </summary>
    private static Dictionary<string, string> StripProviderOverrideKeys(
        Dictionary<string, string> settings)
    {
        if (settings.Count == 0)
        {
            return settings;
        }

        return settings
            .Where(pair => !HeroProviderOverrideKeys.IsProviderOverrideKey(pair.Key))
            .ToDictionary(pair => pair.Key, pair => pair.Value, StringComparer.Ordinal);
    }

    /// <summary>
    /// Applies only to GitHub Copilot; other executors keep their model parameters untouched.
    /// </summary>
    private static void ApplyCopilotFusionTierPolicy(
        AIProviderType executorType,
        HeroConfigurationDto configuration)
    {
        if (executorType != AIProviderType.GitHubCopilot)
        {
            return;
        }

        var parameters = configuration.Model.Parameters;
        var tier = parameters.TryGetValue(CopilotFusionTierParameterKey, out var rawTier)
            ? rawTier?.Trim()
            : null;
        // A missing or blank tier, or the exact lowercase "unset", removes the tier parameter
        // entirely.
        if (string.IsNullOrWhiteSpace(tier)
            || string.Equals(tier, "unset", StringComparison.Ordinal))
        {
            parameters.Remove(CopilotFusionTierParameterKey);
            return;
        }

        // The tier is validated before the model is checked, so an unparseable tier throws even
        // when the model would have caused it to be dropped.
        if (!CopilotFusionTierJsonConverter.TryParseWireValue(tier, out var fusionTier))
        {
            throw new UserFriendlyException(
                "Copilot Fusion tier must be one of standard, high, or max.",
                logLevel: LogLevel.Warning);
        }

        var model = parameters.TryGetValue("model", out var rawModel)
            ? rawModel?.Trim()
            : null;
        // A valid tier is silently discarded when the model is not CopilotFusionModelValue; the
        // model comparison ignores case.
        if (!string.Equals(model, CopilotFusionModelValue, StringComparison.OrdinalIgnoreCase))
        {
            parameters.Remove(CopilotFusionTierParameterKey);
            return;
        }

        // The stored tier is rewritten in its canonical wire form, as produced by ToWireValue.
        parameters[CopilotFusionTierParameterKey] =
            CopilotFusionTierJsonConverter.ToWireValue(fusionTier);
    }

    /// <summary>
    /// Normalizes AdditionalSettings in place as a side effect, then checks them by parsing and
    /// discarding the result.
    /// </summary>
    private static void ValidateProviderOverrides(
        AIProviderType executorType,
        HeroConfigurationDto configuration)
    {
        configuration.AdditionalSettings = NormalizeAdditionalSettings(configuration.AdditionalSettings);

        try
        {
            _ = HeroProviderConfigurationMapper.Parse(executorType, configuration.AdditionalSettings);
        }
        catch (HeroProviderConfigurationException exception)
        {
            // Mapper errors are rethrown as a user-facing exception with the same message, logged
            // at Warning level.
            throw new UserFriendlyException(exception.Message, logLevel: LogLevel.Warning);
        }
    }

    private static void ValidateJunieCredentialOverrides(
        AIProviderType executorType,
        HeroConfigurationDto configuration)
    {
        // Tolerates a null configuration and null sections. This method rejects credential keys,
        // whereas RemoveJunieCredentials removes them silently.
        if (executorType != AIProviderType.JunieCli || configuration == null)
        {
            return;
        }

        var collections = new[]
        {
            configuration.Cli?.Parameters,
            configuration.Model?.Parameters,
            configuration.Style?.Parameters
        };
        // Sections are checked in order (CLI, model, style, then additional settings). The first
        // credential key found is named in the exception.
        foreach (var keys in collections)
        {
            var credentialKey = keys?.Keys.FirstOrDefault(IsJunieCredentialKey);
            if (credentialKey != null)
            {
                throw JunieCredentialOverrideException(credentialKey);
            }
        }

        var additionalKey = configuration.AdditionalSettings?.Keys.FirstOrDefault(IsJunieCredentialKey);
        if (additionalKey != null)
        {
            throw JunieCredentialOverrideException(additionalKey);
        }
    }

    private static UserFriendlyException JunieCredentialOverrideException(string key)
        => new(
            $"Junie authentication is managed by the system; remove credential setting '{key}' from the Hero configuration.",
            logLevel: LogLevel.Warning);

    /// <summary>
    /// Strips credential-like keys from every parameter map and from the additional settings, for
    /// the Junie executor only.
    /// </summary>
    private static void RemoveJunieCredentials(
        AIProviderType executorType,
        HeroConfigurationDto configuration)
    {
        if (executorType != AIProviderType.JunieCli)
        {
            return;
        }

        RemoveJunieCredentialParameters(configuration.Cli?.Parameters);
        RemoveJunieCredentialParameters(configuration.Model?.Parameters);
        RemoveJunieCredentialParameters(configuration.Style?.Parameters);
        if (configuration.AdditionalSettings != null)
        {
            RemoveJunieCredentialSettings(configuration.AdditionalSettings);
        }
    }

    private static void RemoveJunieCredentialParameters(
        Dictionary<string, string>? parameters)
    {
        if (parameters == null)
        {
            return;
        }

        // The matching keys are copied to an array first, because removing entries while
        // enumerating the dictionary's own Keys would throw.
        foreach (var key in parameters.Keys.Where(IsJunieCredentialKey).ToArray())
        {
            parameters.Remove(key);
        }
    }

    private static void RemoveJunieCredentialSettings(Dictionary<string, string> settings)
    {
        foreach (var key in settings.Keys.Where(IsJunieCredentialKey).ToArray())
        {
            settings.Remove(key);
        }
    }

    /// <summary>
    /// Drops every character that is not a letter or digit, lowercases the rest, and then looks for
    /// sensitive substrings. For example, "API_KEY" becomes "apikey", and "x-auth-header" becomes
    /// "xauthheader", which contains "auth". Because this is substring matching, a key like
    /// "authorName" also counts.
    /// </summary>
    private static bool IsJunieCredentialKey(string key)
    {
        var compact = new string(key.Where(char.IsLetterOrDigit).ToArray()).ToLowerInvariant();
        return compact.Contains("auth", StringComparison.Ordinal)
            || compact.Contains("token", StringComparison.Ordinal)
            || compact.Contains("credential", StringComparison.Ordinal)
            || compact.Contains("secret", StringComparison.Ordinal)
            || compact.Contains("password", StringComparison.Ordinal)
            || compact.Contains("apikey", StringComparison.Ordinal);
    }

    /// <summary>
    /// Builds a new DTO from the given equipment; a null input yields empty id and name and an
    /// empty parameter map.
    /// </summary>
    private static HeroEquipmentDto CloneEquipment(HeroEquipmentDto? equipment)
    {
        return new HeroEquipmentDto
        {
            EquipmentId = equipment?.EquipmentId ?? string.Empty,
            Name = equipment?.Name ?? string.Empty,
            Summary = equipment?.Summary,
            Family = equipment?.Family,
            Icon = equipment?.Icon,
            ParentAgentCliId = equipment?.ParentAgentCliId,
            Source = equipment?.Source,
            SourceTemplateId = equipment?.SourceTemplateId,
            IsReadOnly = equipment?.IsReadOnly,
            FieldConstraints = equipment?.FieldConstraints.Select(item => new HeroModelFieldConstraintDto
            {
                Key = item.Key,
                IsRequired = item.IsRequired,
                IsReadOnly = item.IsReadOnly,
                Description = item.Description
            }).ToList() ?? [],
            Parameters = equipment?.Parameters == null
                ? new Dictionary<string, string>(StringComparer.Ordinal)
                : new Dictionary<string, string>(equipment.Parameters, StringComparer.Ordinal)
        };
    }

    /// <summary>
    /// Blank values become null; otherwise the value is trimmed and lowercased, so " Claude " gives
    /// "claude".
    /// </summary>
    private static string? NormalizeFamily(string? value)
    {
        return string.IsNullOrWhiteSpace(value) ? null : value.Trim().ToLowerInvariant();
    }

    /// <summary>
    /// A blank family on either side counts as a match. ("Claude", " claude ") and (null, "codex")
    /// match; ("claude", "codex") does not.
    /// </summary>
    private static bool FamiliesMatch(string? left, string? right)
    {
        var normalizedLeft = NormalizeFamily(left);
        var normalizedRight = NormalizeFamily(right);
        return string.IsNullOrWhiteSpace(normalizedLeft)
               || string.IsNullOrWhiteSpace(normalizedRight)
               || string.Equals(normalizedLeft, normalizedRight, StringComparison.Ordinal);
    }

    private static string? InferAgentCliFamily(
        AIProviderType executorType,
        string equipmentId,
        string name)
    {
        // The executor type decides first. The text search below runs only for executor types not
        // listed here.
        if (executorType == AIProviderType.ClaudeCodeCli)
        {
            return "claude";
        }

        if (executorType == AIProviderType.CodexCli)
        {
            return "codex";
        }

        if (executorType == AIProviderType.GitHubCopilot)
        {
            return "copilot";
        }

        if (executorType == AIProviderType.HermesCli)
        {
            return "hermes";
        }

        if (executorType == AIProviderType.OpenCodeCli)
        {
            return "opencode";
        }

        if (executorType == AIProviderType.CodebuddyCli)
        {
            return "codebuddy";
        }

        if (executorType == AIProviderType.QoderCli)
        {
            return "qoder";
        }

        if (executorType == AIProviderType.KiroCli)
        {
            return "kiro";
        }

        if (executorType == AIProviderType.KimiCli)
        {
            return "kimi";
        }

        if (executorType == AIProviderType.GeminiCli)
        {
            return "gemini";
        }

        if (executorType == AIProviderType.JunieCli)
        {
            return "junie";
        }

        if (executorType == AIProviderType.DeepAgentsCli)
        {
            return "deepagents";
        }

        if (executorType == AIProviderType.ReasonixCli)
        {
            return "reasonix";
        }

        if (executorType == AIProviderType.PiCli)
        {
            return "pi";
        }

        if (executorType == AIProviderType.OmpCli)
        {
            return "omp";
        }

        if (executorType == AIProviderType.DshCli)
        {
            return "dsh";
        }

        // Text fallback: the lowercased "id name" string is checked in a fixed order, and the
        // first hit wins. "Claude GPT bridge" gives "claude" because claude is tested before gpt.
        var combined = $"{equipmentId} {name}".ToLowerInvariant();
        if (combined.Contains("claude"))
        {
            return "claude";
        }

        if (combined.Contains("codex") || combined.Contains("gpt"))
        {
            return "codex";
        }

        if (combined.Contains("copilot"))
        {
            return "copilot";
        }

        if (combined.Contains("hermes"))
        {
            return "hermes";
        }

        if (combined.Contains("opencode") || combined.Contains("open code"))
        {
            return "opencode";
        }

        if (combined.Contains("codebuddy") || combined.Contains("boddycode"))
        {
            return "codebuddy";
        }

        if (combined.Contains("qoder"))
        {
            return "qoder";
        }

        // Only the hyphenated "kiro-cli" matches; a plain "kiro" in the text does not.
        if (combined.Contains("kiro-cli"))
        {
            return "kiro";
        }

        if (combined.Contains("kimi"))
        {
            return "kimi";
        }

        if (combined.Contains("gemini"))
        {
            return "gemini";
        }

        if (combined.Contains("junie"))
        {
            return "junie";
        }

        if (combined.Contains("deepagents") || combined.Contains("deepagents-acp"))
        {
            return "deepagents";
        }

        // ReasonixCli, PiCli, OmpCli and DshCli are recognised only by executor type; there is no
        // text fallback for them.
        return null;
    }

    private static string? InferModelFamily(
        string equipmentId,
        IReadOnlyDictionary<string, string> parameters,
        string name)
    {
        // A null parameters map is tolerated, and the model value is then left out of the search
        // text.
        var model = parameters != null && parameters.TryGetValue("model", out var modelValue)
            ? modelValue
            : null;
        var combined = $"{equipmentId} {name} {model}".ToLowerInvariant();
        // The anthropic family is tested first and also covers glm and minimax, so text containing
        // both "claude" and "gpt" gives "anthropic".
        if (combined.Contains("claude") || combined.Contains("glm") || combined.Contains("minimax") || combined.Contains("anthropic"))
        {
            return "anthropic";
        }

        if (combined.Contains("gemini"))
        {
            return "gemini";
        }

        if (combined.Contains("junie"))
        {
            return "junie";
        }

        if (combined.Contains("gpt") || combined.Contains("codex"))
        {
            return "gpt";
        }

        return null;
    }

    /// <summary>
    /// Joins the non-blank CLI, model and style names with " / ". For example, "Codex", null and
    /// "Concise" give "Codex / Concise"; if all three are blank the result is null.
    /// </summary>
    private static string? BuildAgentCliModelSummary(HeroConfigurationDto configuration)
    {
        var parts = new[]
        {
            configuration.Cli?.Name,
            configuration.Model?.Name,
            configuration.Style?.Name
        }.Where(value => !string.IsNullOrWhiteSpace(value)).ToArray();

        return parts.Length == 0 ? null : string.Join(" / ", parts);
    }

    /// <summary>
    /// 获取当日成就快照
    /// </summary>
    public async Task<DailyAchievementSnapshotDto> GetDailyAchievementSnapshotAsync(
        CancellationToken cancellationToken = default)
    {
        // Reads the daily grain's snapshot, may backfill MonoSpecs detections into it, and then
        // maps it to the DTO.
        cancellationToken.ThrowIfCancellationRequested();

        var grain = _grainFactory.GetDailyAchievementGrain();
        var snapshot = await grain.GetSnapshotAsync();
        snapshot = await ReportExistingMonoSpecsProjectsIfPendingAsync(snapshot, cancellationToken);
        return MapDailyAchievementSnapshot(snapshot);
    }

    private async Task<DailyAchievementSnapshot> ReportExistingMonoSpecsProjectsIfPendingAsync(
        DailyAchievementSnapshot snapshot,
        CancellationToken cancellationToken)
    {
        // The backfill runs only while a "daily.monospec.detected" achievement exists and is not
        // yet completed.
        var monoSpecsBucket = snapshot.Achievements?
            .FirstOrDefault(item => item.CanonicalKey == "daily.monospec.detected");
        if (monoSpecsBucket == null || monoSpecsBucket.IsCompleted)
        {
            return snapshot;
        }

        // The day key is computed once, before the loop, and is shared by every project's dedupe
        // key.
        var dayKey = LocalDayBoundary.FromTimeProvider(_timeProvider)
            .GetDateKey(DateTime.UtcNow);
        var grain = _grainFactory.GetDailyAchievementGrain();
        var projects = await _projectRepository.GetListAsync();
        // Every project is checked, even after the achievement completes partway through the loop.
        foreach (var project in projects)
        {
            cancellationToken.ThrowIfCancellationRequested();

            try
            {
                var config = await _monoSpecsService.GetConfigAsync(project.Path);
                if (!config.IsMonoSpecs)
                {
                    continue;
                }

                var projectId = project.Id.Value.ToString("D");
                // The snapshot returned by each applied event replaces the previous one, so the
                // caller gets the state after the last event. The dedupe key is unique per project
                // and local day.
                snapshot = await grain.ApplyAchievementEventAsync(new AchievementEventRequest
                {
                    SourceAction = "monospec.detected",
                    SourceDedupeKey = $"monospec.detected:existing-project:{projectId}:{dayKey}",
                    OccurredAtUtc = DateTime.UtcNow,
                    ProjectId = projectId,
                    MetadataJson = JsonSerializer.Serialize(
                        new Dictionary<string, string?>
                        {
                            ["source"] = "project-scan-backend",
                            ["projectPath"] = project.Path,
                            ["isMonoSpecs"] = "true"
                        })
                });
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                // Failures for one project are logged and the scan moves on; cancellation is
                // excluded from the filter so it still propagates.
                Logger.LogWarning(ex, "Failed to check MonoSpecs detection for project {ProjectId}", project.Id.Value);
            }
        }

        return snapshot;
    }

    /// <summary>
    /// 记录正式成就事件并返回事件处理后的最新快照
    /// </summary>
    public async Task<AchievementEventIngestionResultDto> IngestAchievementEventAsync(
        AchievementEventRequestDto input,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // An unsupported action or a blank dedupe key records nothing, but the current snapshots
        // are still returned.
        if (!AchievementEventActions.IsSupported(input.SourceAction)
            || string.IsNullOrWhiteSpace(input.SourceDedupeKey))
        {
            return await BuildAchievementEventIngestionResultAsync(cancellationToken);
        }

        var historicalTimelineGrain = _grainFactory.GetHistoricalTimelineGrain();
        await historicalTimelineGrain.RecordAsync(BuildAchievementTimelineEvent(input));
        // The flush is awaited before the snapshots are read, so they are taken only after the
        // timeline grain has flushed this event.
        await historicalTimelineGrain.FlushAsync();

        return await BuildAchievementEventIngestionResultAsync(cancellationToken);
    }

    private async Task<AchievementEventIngestionResultDto> BuildAchievementEventIngestionResultAsync(
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // The two snapshots are read one after the other, not as one atomic pair.
        var dailySnapshot = await _grainFactory.GetDailyAchievementGrain().GetSnapshotAsync();
        var globalSnapshot = await _grainFactory.GetGlobalAchievementGrain().GetSnapshotAsync();

        return new AchievementEventIngestionResultDto
        {
            Daily = MapDailyAchievementSnapshot(dailySnapshot),
            Global = MapGlobalAchievementSnapshot(globalSnapshot)
        };
    }

    private HistoricalTimelineEventWriteModel BuildAchievementTimelineEvent(
        AchievementEventRequestDto input)
    {
        // A missing viewer id falls back to the fixed single-user id.
        var viewerId = string.IsNullOrWhiteSpace(input.ViewerId)
            ? "__global_single_user__"
            : input.ViewerId.Trim();
        var sourceAction = AchievementEventActions.Normalize(input.SourceAction);
        var occurredAtUtc = NormalizeAchievementEventTimestamp(input.OccurredAtUtc);
        // The dedupe key is scoped using the normalized action name, so the recurring-signal check
        // sees the normalized form.
        var sourceDedupeKey = ScopeAchievementDedupeKeyToLocalDay(
            sourceAction,
            input.SourceDedupeKey.Trim(),
            occurredAtUtc,
            LocalDayBoundary.FromTimeProvider(_timeProvider));
        // Caller metadata is copied into a case-insensitive map, so it must not hold keys that
        // differ only by case; such duplicates make the copy throw. viewerId and sourceAction then
        // overwrite any caller entries with those names in any casing.
        var metadata = new Dictionary<string, string?>(
            input.Metadata ?? new Dictionary<string, string?>(StringComparer.OrdinalIgnoreCase),
            StringComparer.OrdinalIgnoreCase)
        {
            ["viewerId"] = viewerId,
            ["sourceAction"] = sourceAction
        };

        var projectId = NormalizeAchievementOptional(input.ProjectId);
        var repositoryId = NormalizeAchievementOptional(input.RepositoryId);
        var sessionId = NormalizeAchievementOptional(input.SessionId);
        // Each optional id overrides a caller metadata entry only when it is non-null after
        // normalization.
        if (projectId != null)
        {
            metadata["projectId"] = projectId;
        }

        if (repositoryId != null)
        {
            metadata["repositoryId"] = repositoryId;
        }

        if (sessionId != null)
        {
            metadata["sessionId"] = sessionId;
        }

        var (entityType, entityId) = ResolveAchievementTimelineEntity(
            projectId,
            sessionId,
            sourceAction,
            sourceDedupeKey);

        return SystemHistoryFactory.CreateTimelineEvent(
            entityType,
            entityId,
            sourceAction,
            sourceDedupeKey,
            metadata,
            occurredAtUtc: occurredAtUtc,
            projectId: projectId,
            sessionId: sessionId,
            source: "hero-achievement-event");
    }

    /// <summary>
    /// Example: action "review.submitted" with key "review:42" gives "review:42:" followed by the
    /// day key of occurredAtUtc. The same key on the next local day is therefore distinct, while
    /// all other actions keep their key unchanged.
    /// </summary>
    private static string ScopeAchievementDedupeKeyToLocalDay(
        string sourceAction,
        string sourceDedupeKey,
        DateTime occurredAtUtc,
        LocalDayBoundary localDays)
    {
        // These are recurring workspace signals, not user-issued commands. Their
        // dedupe keys identify one surface/resource, so scope them to the local
        // day to let the next day recompute the daily achievement.
        var recurringSignal = sourceAction is "monospec.detected"
            or "review.submitted"
            or "session.advanced";
        return recurringSignal
            ? $"{sourceDedupeKey}:{localDays.GetDateKey(occurredAtUtc)}"
            : sourceDedupeKey;
    }
}

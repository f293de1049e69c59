/*
 * Turns per-run provider override entries from an additional-settings dictionary into a validated
 * HeroProviderOverrides value, then layers that value onto a saved ProviderConfiguration. Parse
 * skips keys that HeroProviderOverrideKeys does not treat as overrides. It checks each remaining
 * key against per-provider allow-lists: fixed "provider.*" keys in ProviderSpecificAllowedKeys,
 * and "provider.settings.*" names in ProviderSpecificAllowedSettingNames. It then normalizes the
 * value through provider-specific validators, which throw HeroProviderConfigurationException on
 * bad input. Merge copies the base configuration through Clone and replaces only the fields an
 * override actually set; settings are merged key by key. GetInvalidProviderKeys and
 * HasProviderOverrides reuse the same key predicates to inspect settings without throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CalsaBex.Models;
using CalsaBex.ClaudeHelper.Types;

namespace CalsaBex.ClaudeHelper.AI.Configuration;

/// <summary>
/// Holds no instance state; every table below is a static read-only lookup built once and shared by
/// all calls.
/// </summary>
public static class HeroProviderConfigurationMapper
{
    /// <summary>
    /// Web defaults are shared by every JSON read here and by the re-serialization in
    /// ParseStrictJsonStringArray, so normalized array values always come out in the same format.
    /// </summary>
    private static readonly System.Text.Json.JsonSerializerOptions JsonOptions =
        new(System.Text.Json.JsonSerializerDefaults.Web);

    /// <summary>
    /// Case-sensitive setting names a DeepAgentsCli run may set under "provider.settings.";
    /// IsAllowedForProvider rejects any other name for that provider.
    /// </summary>
    private static readonly IReadOnlySet<string> DeepAgentsAllowedSettingNames =
        new HashSet<string>(StringComparer.Ordinal)
        {
            "workspaceRoot",
            "agentName",
            "agentDescription",
            "skillsDirectories",
            "memoryFiles",
            "arguments",
            "startupTimeoutMs"
        };

    /// <summary>
    /// GitHubCopilot setting names; of these, fusionTier, reasoningEffort and reasoningSummary get
    /// value checks, and Parse also ties fusionTier to the "fusion" model.
    /// </summary>
    private static readonly IReadOnlySet<string> GitHubCopilotAllowedSettingNames =
        new HashSet<string>(StringComparer.Ordinal)
        {
            "mode",
            "noAskUser",
            "timeout",
            "reasoningEffort",
            "reasoningSummary",
            "fusionTier"
        };

    /// <summary>
    /// DeepAgentsCli settings whose values must be JSON string arrays; ParseStrictJsonStringArray
    /// validates and re-serializes them. The same "arguments" name for JunieCli or DshCli is not
    /// JSON-checked.
    /// </summary>
    private static readonly IReadOnlySet<string> DeepAgentsJsonArraySettingNames =
        new HashSet<string>(StringComparer.Ordinal)
        {
            "skillsDirectories",
            "memoryFiles",
            "arguments"
        };

    /// <summary>
    /// PiCli names; PiCli and OmpCli values both go through ValidatePiProviderSetting.
    /// </summary>
    private static readonly IReadOnlySet<string> PiAllowedSettingNames =
        new HashSet<string>(StringComparer.Ordinal)
        {
            "provider",
            "thinking",
            "sessionDirectory",
            "noSession",
            "disableAllTools",
            "disableBuiltinTools"
        };

    /// <summary>
    /// Same as the PiCli list minus sessionDirectory, so the sessionDirectory branch of
    /// ValidatePiProviderSetting is reached only for PiCli.
    /// </summary>
    private static readonly IReadOnlySet<string> OmpAllowedSettingNames =
        new HashSet<string>(StringComparer.Ordinal)
        {
            "provider",
            "thinking",
            "noSession",
            "disableAllTools",
            "disableBuiltinTools"
        };

    /// <summary>
    /// JunieCli names; any credential-looking name is rejected earlier by ValidateProviderKey,
    /// whatever this list holds.
    /// </summary>
    private static readonly IReadOnlySet<string> JunieAllowedSettingNames =
        new HashSet<string>(StringComparer.Ordinal)
        {
            "provider",
            "arguments",
            "startupTimeoutMs",
            "effort",
            "brave"
        };

    /// <summary>
    /// DshCli names; startupTimeoutMs and arguments get value checks in
    /// ValidateDshCliProviderSetting.
    /// </summary>
    private static readonly IReadOnlySet<string> DshAllowedSettingNames =
        new HashSet<string>(StringComparer.Ordinal)
        {
            "provider",
            "arguments",
            "startupTimeoutMs"
        };

    /// <summary>
    /// Lookup ignores case, but ValidateClaudeCodeProviderSetting lowercases the value first, so
    /// the stored value is always lowercase. ClaudeCodeCli has no names table, so only "effort" is
    /// value-checked for it.
    /// </summary>
    private static readonly IReadOnlySet<string> ClaudeCodeAllowedEffortLevels =
        new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "low",
            "medium",
            "high",
            "xhigh",
            "max"
        };

    /// <summary>
    /// Providers with no entry here, such as ClaudeCodeCli, CodexCli, OpenCodeCli and HermesCli,
    /// accept any "provider.settings." name, because IsAllowedForProvider returns true when this
    /// lookup misses.
    /// </summary>
    private static readonly IReadOnlyDictionary<AIProviderType, IReadOnlySet<string>> ProviderSpecificAllowedSettingNames =
        new Dictionary<AIProviderType, IReadOnlySet<string>>
        {
            [AIProviderType.GitHubCopilot] = GitHubCopilotAllowedSettingNames,
            [AIProviderType.PiCli] = PiAllowedSettingNames,
            [AIProviderType.OmpCli] = OmpAllowedSettingNames,
            [AIProviderType.DeepAgentsCli] = DeepAgentsAllowedSettingNames,
            [AIProviderType.JunieCli] = JunieAllowedSettingNames,
            [AIProviderType.DshCli] = DshAllowedSettingNames,
        };

    /// <summary>
    /// Exact non-settings keys each provider may override; a provider with no entry here can use
    /// none of them. For example, "provider.permissionMode" appears only for GitHubCopilot and
    /// DeepAgentsCli.
    /// </summary>
    private static readonly IReadOnlyDictionary<AIProviderType, IReadOnlySet<string>> ProviderSpecificAllowedKeys =
        new Dictionary<AIProviderType, IReadOnlySet<string>>
        {
            [AIProviderType.ClaudeCodeCli] = new HashSet<string>(StringComparer.Ordinal)
            {
                "provider.model",
                "provider.workingDirectory",
                "provider.allowedTools",
                "provider.disallowedTools",
                "provider.executablePath",
                "provider.apiKey",
                "provider.apiEndpoint",
                "provider.modelMapping"
            },
            [AIProviderType.GitHubCopilot] = new HashSet<string>(StringComparer.Ordinal)
            {
                "provider.model",
                "provider.workingDirectory",
                "provider.permissionMode",
                "provider.allowedTools",
                "provider.disallowedTools",
                "provider.executablePath",
                "provider.apiKey",
                "provider.apiEndpoint",
                "provider.modelMapping"
            },
            [AIProviderType.CodexCli] = new HashSet<string>(StringComparer.Ordinal)
            {
                "provider.model",
                "provider.workingDirectory",
                "provider.executablePath",
                "provider.apiKey",
                "provider.apiEndpoint",
                "provider.modelMapping"
            },
            [AIProviderType.OpenCodeCli] = new HashSet<string>(StringComparer.Ordinal)
            {
                "provider.model",
                "provider.workingDirectory",
                "provider.executablePath",
                "provider.apiKey",
                "provider.apiEndpoint",
                "provider.modelMapping"
            },
            [AIProviderType.HermesCli] = new HashSet<string>(StringComparer.Ordinal)
            {
                "provider.model",
                "provider.workingDirectory",
                "provider.executablePath",
                "provider.apiEndpoint",
                "provider.modelMapping"
            },
            [AIProviderType.JunieCli] = new HashSet<string>(StringComparer.Ordinal)
            {
                "provider.model",
                "provider.workingDirectory",
                "provider.executablePath",
                "provider.apiEndpoint",
                "provider.modelMapping"
            },
            [AIProviderType.DshCli] = new HashSet<string>(StringComparer.Ordinal)
            {
                "provider.model",
                "provider.workingDirectory",
                "provider.executablePath"
            },
            [AIProviderType.DeepAgentsCli] = new HashSet<string>(StringComparer.Ordinal)
            {
                "provider.model",
                "provider.workingDirectory",
                "provider.permissionMode",
                "provider.executablePath"
            },
            [AIProviderType.PiCli] = new HashSet<string>(StringComparer.Ordinal)
            {
                "provider.model",
                "provider.workingDirectory",
                "provider.executablePath"
            },
            [AIProviderType.OmpCli] = new HashSet<string>(StringComparer.Ordinal)
            {
                "provider.model",
                "provider.workingDirectory",
                "provider.executablePath"
            }
        };

    // 解析 HERO provider override 元数据，并生成可用于执行的 canonical 语义
    public static HeroProviderOverrides Parse(
        AIProviderType providerType,
        IReadOnlyDictionary<string, string>? additionalSettings)
    {
        // The provider check runs before the settings are examined, so an unsupported provider
        // throws even when there are no settings.
        if (!providerType.IsActivelySupportedProviderType())
        {
            throw new HeroProviderConfigurationException(
                $"Executor '{providerType}' is not supported.");
        }

        // Null and empty input both yield all-null overrides with a non-null, empty Settings
        // dictionary.
        if (additionalSettings == null || additionalSettings.Count == 0)
        {
            return Empty();
        }

        // Each field stays null unless its key is present and non-blank; Merge reads null as "keep
        // the saved value".
        string? model = null;
        string? workingDirectory = null;
        string? permissionMode = null;
        string[]? allowedTools = null;
        string[]? disallowedTools = null;
        string? executablePath = null;
        string? apiKey = null;
        string? apiEndpoint = null;
        Dictionary<string, string>? modelMapping = null;
        // Ordinal comparison keeps setting names case-sensitive, matching the allow-lists above.
        Dictionary<string, string> settings = new(StringComparer.Ordinal);

        foreach (var kvp in additionalSettings)
        {
            // Keys outside the override namespace belong to other metadata and are skipped rather
            // than rejected.
            if (!HeroProviderOverrideKeys.IsProviderOverrideKey(kvp.Key))
            {
                continue;
            }

            // The key is validated before its value is parsed, so a disallowed key throws even
            // when its value is empty.
            ValidateProviderKey(providerType, kvp.Key);

            // Trimmed once here; a null value stays null and each parser below decides what null
            // means.
            var value = kvp.Value?.Trim();
            if (kvp.Key == "provider.model")
            {
                // Whitespace-only values become null, so an empty override cannot clear a saved
                // model; the same holds for the other scalar fields.
                model = NormalizeOptional(value);
            }
            else if (kvp.Key == "provider.workingDirectory")
            {
                workingDirectory = NormalizeOptional(value);
            }
            else if (kvp.Key == "provider.permissionMode")
            {
                // Unlike the other scalar keys, an empty permission mode throws instead of being
                // ignored.
                permissionMode = ParsePermissionMode(value);
            }
            else if (kvp.Key == "provider.allowedTools")
            {
                // An empty value gives an empty array, which Merge treats as no override.
                allowedTools = ParseArray(value, kvp.Key);
            }
            else if (kvp.Key == "provider.disallowedTools")
            {
                disallowedTools = ParseArray(value, kvp.Key);
            }
            else if (kvp.Key == "provider.executablePath")
            {
                executablePath = NormalizeOptional(value);
            }
            else if (kvp.Key == "provider.apiKey")
            {
                apiKey = NormalizeOptional(value);
            }
            else if (kvp.Key == "provider.apiEndpoint")
            {
                apiEndpoint = NormalizeOptional(value);
            }
            else if (kvp.Key == "provider.modelMapping")
            {
                // A blank value gives an empty dictionary, which Merge also ignores.
                modelMapping = ParseDictionary(value, kvp.Key);
            }
            else
            {
                // Every remaining key is expected to map to a setting name; a key that passed
                // validation but yields no name is still reported as unsupported.
                var settingName = HeroProviderOverrideKeys.TryGetSettingName(kvp.Key);
                if (settingName == null)
                {
                    throw new HeroProviderConfigurationException(
                        $"Unsupported provider override key '{kvp.Key}'.");
                }

                // Stored under the name TryGetSettingName returns, holding the provider-normalized
                // value rather than the raw text.
                settings[settingName] = ValidateProviderSetting(
                    providerType,
                    settingName,
                    value,
                    kvp.Key);
            }
        }

        // Runs after the loop, so it sees the final model whatever order the entries were
        // enumerated in. Example: fusionTier "high" with model "gpt" throws; with model unset,
        // blank or "FUSION" it passes.
        if (providerType == AIProviderType.GitHubCopilot &&
            settings.ContainsKey("fusionTier") &&
            !string.IsNullOrWhiteSpace(model) &&
            !string.Equals(model, "fusion", StringComparison.OrdinalIgnoreCase))
        {
            throw new HeroProviderConfigurationException(
                "Provider override key 'provider.settings.fusionTier' can only be used with model 'fusion'.");
        }

        return new HeroProviderOverrides(
            model,
            workingDirectory,
            permissionMode,
            allowedTools,
            disallowedTools,
            executablePath,
            apiKey,
            apiEndpoint,
            modelMapping,
            settings);
    }

    // 将保存态配置与临时 override 合并成本次执行态配置
    public static ProviderConfiguration Merge(
        ProviderConfiguration baseConfiguration,
        HeroProviderOverrides overrides)
    {
        // Both arguments are required; Clone would otherwise fail on a null base.
        ArgumentNullException.ThrowIfNull(baseConfiguration);
        ArgumentNullException.ThrowIfNull(overrides);

        // Works on a copy so the caller's saved configuration and its collections are never
        // changed by the merge.
        var merged = Clone(baseConfiguration);

        // Only non-blank overrides replace base values; blanks leave the saved value in place.
        if (!string.IsNullOrWhiteSpace(overrides.Model))
        {
            merged.Model = overrides.Model;
        }

        if (!string.IsNullOrWhiteSpace(overrides.WorkingDirectory))
        {
            merged.WorkingDirectory = overrides.WorkingDirectory;
        }

        if (!string.IsNullOrWhiteSpace(overrides.PermissionMode))
        {
            merged.PermissionMode = overrides.PermissionMode;
        }

        // Empty arrays are ignored, so an override cannot clear saved tool lists. The override's
        // array itself is assigned, not a copy.
        if (overrides.AllowedTools is { Length: > 0 })
        {
            merged.AllowedTools = overrides.AllowedTools;
        }

        if (overrides.DisallowedTools is { Length: > 0 })
        {
            merged.DisallowedTools = overrides.DisallowedTools;
        }

        if (!string.IsNullOrWhiteSpace(overrides.ExecutablePath))
        {
            merged.ExecutablePath = overrides.ExecutablePath;
        }

        if (!string.IsNullOrWhiteSpace(overrides.ApiKey))
        {
            merged.ApiKey = overrides.ApiKey;
        }

        if (!string.IsNullOrWhiteSpace(overrides.ApiEndpoint))
        {
            merged.ApiEndpoint = overrides.ApiEndpoint;
        }

        if (overrides.ModelMapping is { Count: > 0 })
        {
            // Copied so the merged configuration does not share the override's dictionary; the
            // override replaces the saved mapping as a whole.
            merged.ModelMapping = new Dictionary<string, string>(
                overrides.ModelMapping,
                StringComparer.Ordinal);
        }

        // Settings merge per name: base entries survive unless overridden. An empty string
        // produced by a validator, such as a blank Claude effort, still overwrites. This relies on
        // Clone always giving a non-null Settings.
        foreach (var setting in overrides.Settings)
        {
            merged.Settings[setting.Key] = setting.Value;
        }

        return merged;
    }

    // 复制配置对象，避免调用方共享可变集合
    public static ProviderConfiguration Clone(ProviderConfiguration configuration)
    {
        // Arrays and dictionaries are copied while strings are shared, since they cannot change. A
        // null Settings becomes an empty Ordinal dictionary so Merge can write into it; a null
        // ModelMapping stays null.
        return new ProviderConfiguration
        {
            Type = configuration.Type,
            Model = configuration.Model,
            Settings = configuration.Settings == null
                ? new Dictionary<string, string>(StringComparer.Ordinal)
                : new Dictionary<string, string>(
                    configuration.Settings,
                    StringComparer.Ordinal),
            WorkingDirectory = configuration.WorkingDirectory,
            PermissionMode = configuration.PermissionMode,
            AllowedTools = configuration.AllowedTools?.ToArray(),
            DisallowedTools = configuration.DisallowedTools?.ToArray(),
            ExecutablePath = configuration.ExecutablePath,
            ApiKey = configuration.ApiKey,
            ApiEndpoint = configuration.ApiEndpoint,
            ModelMapping = configuration.ModelMapping == null
                ? null
                : new Dictionary<string, string>(
                    configuration.ModelMapping,
                    StringComparer.Ordinal)
        };
    }

    // 获取无法写入 HERO metadata 的不支持或跨 Provider override key
    public static IReadOnlyList<string> GetInvalidProviderKeys(
        AIProviderType providerType,
        IReadOnlyDictionary<string, string>? additionalSettings)
    {
        // Null or empty input yields an empty list.
        if (additionalSettings == null || additionalSettings.Count == 0)
        {
            return Array.Empty<string>();
        }

        // Checks only the per-provider allow-lists, not IsSupportedProviderOverrideKey or the
        // Junie credential rule. Results are sorted ordinally for stable output. Example:
        // "provider.apiKey" for DshCli is returned.
        return additionalSettings.Keys
            .Where(HeroProviderOverrideKeys.IsProviderOverrideKey)
            .Where(key => !IsAllowedForProvider(providerType, key))
            .OrderBy(key => key, StringComparer.Ordinal)
            .ToArray();
    }

    // 判断 additionalSettings 中是否包含任何 provider override metadata
    public static bool HasProviderOverrides(IReadOnlyDictionary<string, string>? additionalSettings)
    {
        // A null dictionary produces null here, and comparing with true turns that into false.
        return additionalSettings?.Keys.Any(HeroProviderOverrideKeys.IsProviderOverrideKey) == true;
    }

    /// <summary>
    /// Builds a fresh Settings dictionary on each call, so no two results share one mutable
    /// instance.
    /// </summary>
    private static HeroProviderOverrides Empty() => new(
        null,
        null,
        null,
        null,
        null,
        null,
        null,
        null,
        null,
        new Dictionary<string, string>(StringComparer.Ordinal));

    private static void ValidateProviderKey(
        AIProviderType providerType,
        string key)
    {
        // The Junie credential rule runs first. It tests the bare setting name when
        // TryGetSettingName gives one, otherwise the whole key; "provider.apiKey" becomes
        // "providerapikey" and hits this message rather than the not-allowed one.
        if (providerType == AIProviderType.JunieCli)
        {
            var junieSettingName = HeroProviderOverrideKeys.TryGetSettingName(key) ?? key;
            if (IsJunieCredentialKey(junieSettingName))
            {
                throw new HeroProviderConfigurationException(
                    $"Junie authentication is managed by the system; remove credential setting '{key}' from the Hero configuration.");
            }
        }

        // Order matters: a key unknown to the override namespace gets the generic error before the
        // per-provider check.
        if (!HeroProviderOverrideKeys.IsSupportedProviderOverrideKey(key))
        {
            throw new HeroProviderConfigurationException(
                $"Unsupported provider override key '{key}'.");
        }

        if (!IsAllowedForProvider(providerType, key))
        {
            throw new HeroProviderConfigurationException(
                $"Provider override key '{key}' is not supported for executor '{providerType}'.");
        }
    }

    private static bool IsJunieCredentialKey(string key)
    {
        // Drops non-alphanumerics and lowercases before substring matching, so "api_key",
        // "API-Key" and "accessToken" all match a fragment.
        var normalized = new string(key.Where(char.IsLetterOrDigit).ToArray()).ToLowerInvariant();
        return normalized.Contains("auth", StringComparison.Ordinal) ||
               normalized.Contains("token", StringComparison.Ordinal) ||
               normalized.Contains("credential", StringComparison.Ordinal) ||
               normalized.Contains("secret", StringComparison.Ordinal) ||
               normalized.Contains("password", StringComparison.Ordinal) ||
               normalized.Contains("apikey", StringComparison.Ordinal);
    }

    private static bool IsAllowedForProvider(AIProviderType providerType, string key)
    {
        // Settings keys are checked through the settings-name tables; other keys go through the
        // fixed-key table below.
        if (key.StartsWith("provider.settings.", StringComparison.Ordinal))
        {
            if (!ProviderSpecificAllowedSettingNames.TryGetValue(providerType, out var allowedSettingNames))
            {
                return true;
            }

            var settingName = HeroProviderOverrideKeys.TryGetSettingName(key);
            // A settings key that yields no name is never allowed for a provider that has a names
            // table.
            return settingName != null && allowedSettingNames.Contains(settingName);
        }

        // Exact match only; a provider missing from the table allows no fixed keys.
        return ProviderSpecificAllowedKeys.TryGetValue(
                providerType,
                out var allowedKeys) &&
               allowedKeys.Contains(key);
    }

    private static string ValidateProviderSetting(
        AIProviderType providerType,
        string settingName,
        string? rawValue,
        string key)
    {
        // Dispatches on provider. PiCli and OmpCli share one validator, and DeepAgentsCli is
        // handled inline below.
        if (providerType is AIProviderType.PiCli or AIProviderType.OmpCli)
        {
            return ValidatePiProviderSetting(settingName, rawValue, key);
        }

        if (providerType == AIProviderType.GitHubCopilot)
        {
            return ValidateGitHubCopilotProviderSetting(settingName, rawValue, key);
        }

        if (providerType == AIProviderType.ClaudeCodeCli)
        {
            return ValidateClaudeCodeProviderSetting(settingName, rawValue, key);
        }

        if (providerType == AIProviderType.DshCli)
        {
            return ValidateDshCliProviderSetting(settingName, rawValue, key);
        }

        // Providers without a dedicated validator keep the trimmed value as is, with null turned
        // into an empty string.
        if (providerType != AIProviderType.DeepAgentsCli)
        {
            return rawValue ?? string.Empty;
        }

        // DeepAgentsCli array settings must be strict JSON string arrays.
        if (DeepAgentsJsonArraySettingNames.Contains(settingName))
        {
            return ParseStrictJsonStringArray(rawValue, key);
        }

        if (string.Equals(settingName, "startupTimeoutMs", StringComparison.Ordinal))
        {
            return ValidatePositiveIntegerSetting(rawValue, key);
        }

        return rawValue ?? string.Empty;
    }

    private static string ValidateDshCliProviderSetting(string settingName, string? rawValue, string key)
    {
        // Same positive-integer rule as DeepAgentsCli.
        if (string.Equals(settingName, "startupTimeoutMs", StringComparison.Ordinal))
        {
            return ValidatePositiveIntegerSetting(rawValue, key);
        }

        // For dsh arguments, any profile flag is refused, in line with the error text saying dsh
        // always runs the managed 'acp' profile.
        if (string.Equals(settingName, "arguments", StringComparison.Ordinal) && HasDshProfileOverride(rawValue))
        {
            throw new HeroProviderConfigurationException(
                $"Provider override key '{key}' cannot contain '--profile' because dsh always runs the managed 'acp' profile.");
        }

        return rawValue ?? string.Empty;
    }

    private static bool HasDshProfileOverride(string? rawValue)
    {
        if (rawValue == null)
        {
            return false;
        }

        // A null separator array splits on whitespace. Example: "--model x --PROFILE=dev" yields
        // the token "--PROFILE=dev", which matches without regard to case. Quoting is not
        // interpreted.
        return rawValue
            .Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries)
            .Any(token =>
                token.Equals("--profile", StringComparison.OrdinalIgnoreCase) ||
                token.StartsWith("--profile=", StringComparison.OrdinalIgnoreCase));
    }

    private static string ValidatePositiveIntegerSetting(string? rawValue, string key)
    {
        // Blank, non-numeric, zero, negative and out-of-int-range values all throw. Example: "
        // 3000 " is stored as "3000", and "007" as "7".
        if (!int.TryParse(NormalizeOptional(rawValue), out var value) || value <= 0)
        {
            throw new HeroProviderConfigurationException(
                $"Provider override key '{key}' must be a positive integer.");
        }

        return value.ToString();
    }

    private static string ValidateClaudeCodeProviderSetting(string settingName, string? rawValue, string key)
    {
        if (string.Equals(settingName, "effort", StringComparison.Ordinal))
        {
            // A blank effort returns an empty string, which is still stored and will overwrite a
            // saved effort in Merge.
            var normalized = NormalizeOptional(rawValue)?.ToLowerInvariant();
            if (normalized == null)
            {
                return string.Empty;
            }

            if (!ClaudeCodeAllowedEffortLevels.Contains(normalized))
            {
                throw new HeroProviderConfigurationException(
                    $"Provider override key '{key}' must be one of low, medium, high, xhigh, or max.");
            }

            return normalized;
        }

        return rawValue ?? string.Empty;
    }

    private static string ValidateGitHubCopilotProviderSetting(string settingName, string? rawValue, string key)
    {
        if (string.Equals(settingName, "fusionTier", StringComparison.Ordinal))
        {
            // Parsing and the canonical text come from CopilotFusionTierJsonConverter, so the
            // stored value is its wire form rather than the raw input.
            if (!TallaTia.Libs.Providers.Copilot.CopilotFusionTierJsonConverter.TryParseWireValue(rawValue, out var fusionTier))
            {
                throw new HeroProviderConfigurationException(
                    $"Provider override key '{key}' must be one of standard, high, or max.");
            }

            return TallaTia.Libs.Providers.Copilot.CopilotFusionTierJsonConverter.ToWireValue(fusionTier);
        }

        if (string.Equals(settingName, "reasoningEffort", StringComparison.Ordinal))
        {
            // A null result from the normalizer means the value was rejected; otherwise its
            // normalized form is stored.
            return CopilotOptions.NormalizeReasoningEffort(rawValue)
                ?? throw new HeroProviderConfigurationException(
                    $"Provider override key '{key}' must be one of low, medium, high, or xhigh.");
        }

        if (string.Equals(settingName, "reasoningSummary", StringComparison.Ordinal))
        {
            return CopilotOptions.NormalizeReasoningSummary(rawValue)
                ?? throw new HeroProviderConfigurationException(
                    $"Provider override key '{key}' must be one of none, concise, or detailed.");
        }

        return rawValue ?? string.Empty;
    }

    private static string ValidatePiProviderSetting(string settingName, string? rawValue, string key)
    {
        // Unlike most settings, a blank session directory is an error rather than a pass-through.
        if (string.Equals(settingName, "sessionDirectory", StringComparison.Ordinal))
        {
            return NormalizeOptional(rawValue)
                ?? throw new HeroProviderConfigurationException(
                    $"Provider override key '{key}' must not be empty.");
        }

        // bool.TryParse accepts "true" and "false" in any case, so "TRUE" is stored as "true",
        // while "1" or "yes" are rejected.
        if (string.Equals(settingName, "noSession", StringComparison.Ordinal) ||
            string.Equals(settingName, "disableAllTools", StringComparison.Ordinal) ||
            string.Equals(settingName, "disableBuiltinTools", StringComparison.Ordinal))
        {
            var normalized = NormalizeOptional(rawValue)
                ?? throw new HeroProviderConfigurationException(
                    $"Provider override key '{key}' must be a boolean value.");

            if (!bool.TryParse(normalized, out var parsed))
            {
                throw new HeroProviderConfigurationException(
                    $"Provider override key '{key}' must be a boolean value.");
            }

            return parsed ? "true" : "false";
        }

        return rawValue ?? string.Empty;
    }

    private static string ParseStrictJsonStringArray(string? rawValue, string key)
    {
        // Stricter than ParseArray: a blank value throws, as does any null or blank entry, and
        // there is no de-duplication. Example: [" a ","b"] becomes ["a","b"]; a literal JSON null
        // becomes "[]".
        var normalized = NormalizeOptional(rawValue);
        if (normalized == null)
        {
            throw new HeroProviderConfigurationException(
                $"Provider override key '{key}' must be a JSON string array.");
        }

        try
        {
            var parsed = System.Text.Json.JsonSerializer.Deserialize<string[]>(
                normalized,
                JsonOptions) ?? Array.Empty<string>();

            if (parsed.Any(value => string.IsNullOrWhiteSpace(value)))
            {
                throw new HeroProviderConfigurationException(
                    $"Provider override key '{key}' must contain non-empty string values.");
            }

            return System.Text.Json.JsonSerializer.Serialize(
                parsed.Select(value => value.Trim()).ToArray(),
                JsonOptions);
        }
        catch (HeroProviderConfigurationException)
        {
            throw;
        }
        catch (System.Text.Json.JsonException ex)
        {
            throw new HeroProviderConfigurationException(
                $"Provider override key '{key}' must be a JSON string array.",
                ex);
        }
    }

    /// <summary>
    /// Collapses null, empty and whitespace-only input to null and trims the rest; most optional
    /// values go through this.
    /// </summary>
    private static string? NormalizeOptional(string? value)
        => string.IsNullOrWhiteSpace(value) ? null : value.Trim();

    private static string ParsePermissionMode(string? rawValue)
    {
        // Accepts case-insensitive aliases and stores the enum member name. Example:
        // "Accept-Edits" becomes "acceptEdits", and "bypass" becomes "bypassPermissions".
        var normalized = NormalizeOptional(rawValue)
            ?? throw new HeroProviderConfigurationException(
                "Provider override key 'provider.permissionMode' must not be empty.");

        return normalized.ToLowerInvariant() switch
        {
            "default" => PermissionMode.@default.ToString(),
            "acceptedits" => PermissionMode.acceptEdits.ToString(),
            "accept-edits" => PermissionMode.acceptEdits.ToString(),
            "plan" => PermissionMode.plan.ToString(),
            "bypass" => PermissionMode.bypassPermissions.ToString(),
            "bypasspermissions" => PermissionMode.bypassPermissions.ToString(),
            "bypass-permissions" => PermissionMode.bypassPermissions.ToString(),
            _ => throw new HeroProviderConfigurationException(
                $"Provider override key 'provider.permissionMode' has unsupported value '{normalized}'.")
        };
    }

    /// <summary>
    /// Accepts two formats: a JSON array when the value starts with "[", otherwise a
    /// comma-separated list. Either way entries are trimmed, blanks dropped, and exact duplicates
    /// removed in first-seen order.
    /// </summary>
    private static string[] ParseArray(string? rawValue, string key)
    {
        var normalized = NormalizeOptional(rawValue);
        if (normalized == null)
        {
            return Array.Empty<string>();
        }

        if (normalized.StartsWith("[", StringComparison.Ordinal))
        {
            try
            {
                var parsed = System.Text.Json.JsonSerializer.Deserialize<string[]>(
                    normalized,
                    JsonOptions);

                // Null JSON entries are dropped here rather than rejected.
                return parsed?
                    .Where(value => !string.IsNullOrWhiteSpace(value))
                    .Select(value => value.Trim())
                    .Distinct(StringComparer.Ordinal)
                    .ToArray()
                    ?? Array.Empty<string>();
            }
            catch (System.Text.Json.JsonException ex)
            {
                throw new HeroProviderConfigurationException(
                    $"Provider override key '{key}' must be a JSON string array.",
                    ex);
            }
        }

        // Example: "Read, Write,,Read" becomes ["Read","Write"].
        return normalized.Split(
                ',',
                StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Where(value => !string.IsNullOrWhiteSpace(value))
            .Distinct(StringComparer.Ordinal)
            .ToArray();
    }

    private static Dictionary<string, string> ParseDictionary(
        string? rawValue,
        string key)
    {
        // A blank value, or literal JSON null, gives an empty dictionary. Non-string JSON values
        // fail to deserialize and are reported with the key name.
        var normalized = NormalizeOptional(rawValue);
        if (normalized == null)
        {
            return new Dictionary<string, string>(StringComparer.Ordinal);
        }

        try
        {
            var parsed = System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, string>>(
                normalized,
                JsonOptions);

            // Re-copied with an Ordinal comparer, so model-name lookups in the result are
            // case-sensitive.
            return parsed == null
                ? new Dictionary<string, string>(StringComparer.Ordinal)
                : new Dictionary<string, string>(parsed, StringComparer.Ordinal);
        }
        catch (System.Text.Json.JsonException ex)
        {
            throw new HeroProviderConfigurationException(
                $"Provider override key '{key}' must be a JSON object with string values.",
                ex);
        }
    }
}

/// <summary>
/// Thrown for every validation failure in this mapper, and by no other path in it.
/// </summary>
public sealed class HeroProviderConfigurationException : Exception
{
    public HeroProviderConfigurationException(string message)
        : base(message)
    {
    }

    /// <summary>
    /// Keeps the JSON parser error as the inner exception when a value fails to deserialize.
    /// </summary>
    public HeroProviderConfigurationException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}

/*
 * Converts provider names typed as text into AIProviderType values and sorts each type into one of
 * three groups: actively supported, compatibility-only (IFlowCli and ReasonixCli), or removed
 * (Kiro spellings other than "kiro-cli"). Parsing runs in this order: trim the input, reject
 * removed aliases, check the cache, try the enum name, accept the exact "kiro-cli", and finally
 * turn hyphenated forms into PascalCase and look them up in the alias map. The alias set and the
 * type map are fixed. The only shared state that changes is the static concurrent cache, which
 * grows with each distinct input that parses successfully.
 */
using System.Collections.Concurrent;
using System.Linq;
using CalsaBex.Models;

namespace CalsaBex.ClaudeHelper.AI
{
    /// <summary>
    /// AIProviderType 枚举扩展方法
    /// </summary>
    public static class AIProviderTypeExtensions
    {
        // 缓存字符串到枚举的转换结果
        private static readonly ConcurrentDictionary<string, AIProviderType> _stringToEnumCache = new();

        /// <summary>
        /// Checked with ordinal comparison against the trimmed input; other casings are caught by
        /// the case-insensitive canonical comparison in IsRemovedProviderValue.
        /// </summary>
        private static readonly HashSet<string> _removedProviderAliases = new(StringComparer.Ordinal)
        {
            "kiro",
            "kirocli",
            "KiroCli",
            "KIROCLI",
        };

        // 类型映射补充：支持可选后缀（向后兼容）和连字符格式（kimi-cli）
        private static readonly Dictionary<string, AIProviderType> _typeMap = new(StringComparer.OrdinalIgnoreCase)
        {
            ["ClaudeCodeCli"]    = AIProviderType.ClaudeCodeCli,
            ["GitHubCopilot"]    = AIProviderType.GitHubCopilot,
            ["CodebuddyCli"]    = AIProviderType.CodebuddyCli,
            ["Codebuddy"] = AIProviderType.CodebuddyCli,
            ["codebuddy"] = AIProviderType.CodebuddyCli,
            ["CodexCli"]      = AIProviderType.CodexCli,
            ["OpenCodeCli"]    = AIProviderType.OpenCodeCli,
            ["OpenCode"] = AIProviderType.OpenCodeCli,
            ["opencode"] = AIProviderType.OpenCodeCli,
            ["HermesCli"]      = AIProviderType.HermesCli,
            ["Hermes"]         = AIProviderType.HermesCli,
            ["hermes"]         = AIProviderType.HermesCli,
            ["QoderCli"]       = AIProviderType.QoderCli,
            ["Qoder"]          = AIProviderType.QoderCli,
            ["qoder"]          = AIProviderType.QoderCli,
            ["qodercli"]       = AIProviderType.QoderCli,
            ["KimiCli"]        = AIProviderType.KimiCli,
            ["Kimi"]           = AIProviderType.KimiCli,
            ["kimi"]           = AIProviderType.KimiCli,
            ["kimi-cli"]       = AIProviderType.KimiCli,
            ["kimicli"]        = AIProviderType.KimiCli,
            ["GeminiCli"]      = AIProviderType.GeminiCli,
            ["Gemini"]        = AIProviderType.GeminiCli,
            ["gemini"]        = AIProviderType.GeminiCli,
            ["gemini-cli"]    = AIProviderType.GeminiCli,
            ["geminicli"]     = AIProviderType.GeminiCli,
            ["ReasonixCli"]    = AIProviderType.ReasonixCli,
            ["Reasonix"]       = AIProviderType.ReasonixCli,
            ["reasonix"]       = AIProviderType.ReasonixCli,
            ["reasonix-cli"]   = AIProviderType.ReasonixCli,
            ["PiCli"]         = AIProviderType.PiCli,
            ["Pi"]            = AIProviderType.PiCli,
            ["pi"]            = AIProviderType.PiCli,
            ["pi-cli"]        = AIProviderType.PiCli,
            ["picli"]         = AIProviderType.PiCli,
            ["OmpCli"]        = AIProviderType.OmpCli,
            ["Omp"]           = AIProviderType.OmpCli,
            ["omp"]           = AIProviderType.OmpCli,
            ["omp-cli"]       = AIProviderType.OmpCli,
            ["ompcli"]        = AIProviderType.OmpCli,
            ["JunieCli"]      = AIProviderType.JunieCli,
            ["Junie"]         = AIProviderType.JunieCli,
            ["junie"]         = AIProviderType.JunieCli,
            ["junie-cli"]     = AIProviderType.JunieCli,
            ["juniecli"]      = AIProviderType.JunieCli,
            ["DshCli"]        = AIProviderType.DshCli,
            ["Dsh"]           = AIProviderType.DshCli,
            ["dsh"]           = AIProviderType.DshCli,
            ["dsh-cli"]       = AIProviderType.DshCli,
            ["dshcli"]        = AIProviderType.DshCli,
            ["DeepAgents"]    = AIProviderType.DeepAgentsCli,
            ["deepagents"]    = AIProviderType.DeepAgentsCli,
            // Archived IFlowCli
            ["IFlowCli"]      = AIProviderType.IFlowCli,
            ["IflowCli"]      = AIProviderType.IFlowCli,
            ["iflow"]      = AIProviderType.IFlowCli
        };

        /// <summary>
        /// 尝试将字符串转换为 AIProviderType（支持缓存）
        /// </summary>
        /// <param name="value">字符串值</param>
        /// <param name="providerType">输出的枚举值</param>
        /// <returns>是否转换成功</returns>
        public static bool TryParseAIProviderType(this string value, out AIProviderType providerType)
        {
            // The out value is ClaudeCodeCli whenever false is returned, so callers must check the
            // result and not the out value.
            providerType = AIProviderType.ClaudeCodeCli;

            if (string.IsNullOrWhiteSpace(value))
            {
                return false;
            }

            // Only the later steps use the trimmed text. The cache is keyed on the raw value, so
            // "Kimi" and " Kimi " become separate entries that resolve to the same type.
            var normalized = value.Trim();

            // The removed-alias check runs before the cache lookup, so a retired alias can never
            // be served from the cache.
            if (normalized.IsRemovedProviderValue())
            {
                // A removed alias returns false before any cache read or write, so it is never
                // stored.
                return false;
            }

            // 尝试从缓存获取
            if (_stringToEnumCache.TryGetValue(value, out providerType))
            {
                return true;
            }

            // 尝试直接解析（忽略大小写）
            if (Enum.TryParse(normalized, ignoreCase: true, out providerType))
            {
                // Enum names succeed here in any casing, including the compatibility-only IFlowCli
                // and ReasonixCli. The factory turns those away later with NotSupportedException;
                // they do not produce false here.
                _stringToEnumCache.TryAdd(value, providerType);
                return true;
            }

            // Exact, case-sensitive match: "kiro-cli" is the only spelling that still maps to
            // KiroCli; other Kiro spellings are rejected as removed.
            if (string.Equals(normalized, "kiro-cli", StringComparison.Ordinal))
            {
                // Enum.TryParse cannot match "kiro-cli" because of the hyphen, so this branch
                // catches it before hyphen normalization would turn it into "KiroCli".
                providerType = AIProviderType.KiroCli;
                _stringToEnumCache.TryAdd(value, providerType);
                return true;
            }

            // 处理历史格式和通用格式
            var normalizedValue = NormalizeInput(normalized);

            // The map ignores case. For example, "kimi-cli" normalizes to "KimiCli" and maps to
            // KimiCli, and "QODER" hits the "Qoder" entry unchanged.
            if (_typeMap.TryGetValue(normalizedValue, out providerType))
            {
                _stringToEnumCache.TryAdd(value, providerType);
                return true;
            }

            // A failed TryGetValue leaves default(AIProviderType) in the out value, so this line
            // puts back the ClaudeCodeCli fallback set at the start.
            providerType = AIProviderType.ClaudeCodeCli;
            return false;
        }

        /// <summary>
        /// Returns true only for Kiro spellings other than the exact "kiro-cli". Null or blank
        /// input returns false.
        /// </summary>
        public static bool IsRemovedProviderValue(this string? value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return false;
            }

            var normalized = value.Trim();
            // Same exemption as in TryParseAIProviderType, so the canonical "kiro-cli" is not
            // treated as removed.
            if (string.Equals(normalized, "kiro-cli", StringComparison.Ordinal))
            {
                return false;
            }

            // Only hyphenated input changes here. "kIrOcLi" has no hyphen and is not in the
            // ordinal alias set, but it still equals "KiroCli" when case is ignored, so it counts
            // as removed.
            var canonicalValue = NormalizeInput(normalized);

            // Example: "Kiro-Cli" normalizes to "KiroCli" and is rejected, while "kiro-cli" was
            // already accepted above.
            return _removedProviderAliases.Contains(normalized)
                || string.Equals(canonicalValue, "KiroCli", StringComparison.OrdinalIgnoreCase);
        }

        public static bool IsCompatibilityOnlyProviderType(this AIProviderType providerType)
        {
            // These two types still parse from text. The factory's GetProviderAsync overloads
            // throw for them, and ResolveEffectiveDefaultProvider swaps them for ClaudeCodeCli.
            return providerType == AIProviderType.IFlowCli
                || providerType == AIProviderType.ReasonixCli;
        }

        /// <summary>
        /// Retired types fall back to ClaudeCodeCli; every other value, supported or not, is
        /// returned unchanged.
        /// </summary>
        public static AIProviderType ResolveEffectiveDefaultProvider(this AIProviderType configuredProvider)
        {
            return configuredProvider.IsCompatibilityOnlyProviderType()
                ? AIProviderType.ClaudeCodeCli
                : configuredProvider;
        }

        public static bool IsActivelySupportedProviderType(this AIProviderType providerType)
        {
            // The factory's CreateProvider switch and its IsConfigured check list the same fifteen
            // types. A type added here without a matching switch case falls to the default arm,
            // and the NotSupportedException it throws is rethrown by CreateProvider.
            return providerType is AIProviderType.ClaudeCodeCli or
                   AIProviderType.CodexCli or
                   AIProviderType.GitHubCopilot or
                   AIProviderType.CodebuddyCli or
                   AIProviderType.OpenCodeCli or
                   AIProviderType.HermesCli or
                   AIProviderType.QoderCli or
                   AIProviderType.KiroCli or
                   AIProviderType.KimiCli or
                   AIProviderType.GeminiCli or
                   AIProviderType.DeepAgentsCli or
                   AIProviderType.PiCli or
                   AIProviderType.OmpCli or
                   AIProviderType.JunieCli or
                   AIProviderType.DshCli;
        }

        /// <summary>
        /// 规范化输入字符串
        /// 支持连字符格式（kimi-cli -> KimiCli）
        /// </summary>
        private static string NormalizeInput(string value)
        {
            // 如果包含连字符，转换为 PascalCase
            if (value.Contains('-'))
            {
                // Each segment is title-cased; e.g. "gemini-cli" becomes "GeminiCli". An empty
                // segment, as in "a--b" or a trailing hyphen, contributes nothing.
                var parts = value.Split('-');
                // The rest of each segment is lowercased, so "GitHub-Copilot" becomes
                // "GithubCopilot". That still matches the "GitHubCopilot" key only because the map
                // ignores case.
                return string.Join("", parts.Select(part =>
                {
                    // 将每个部分首字母大写
                    return part.Length == 0 ? part : char.ToUpperInvariant(part[0]) + part[1..].ToLowerInvariant();
                }));
            }

            // Input without a hyphen is returned unchanged; casing is left to the case-insensitive
            // map and comparisons.
            return value;
        }

        /// <summary>
        /// 将 AIProviderType 转换为字符串（向后兼容）
        /// </summary>
        /// <param name="providerType">AI 提供商类型</param>
        /// <returns>字符串表示</returns>
        public static string ToStringValue(this AIProviderType providerType)
        {
            // KiroCli is written as "kiro-cli", the only Kiro spelling that TryParseAIProviderType
            // accepts; its enum name would be rejected as removed. Every other value is written as
            // its enum name, which Enum.TryParse reads back. Any value not listed throws
            // ArgumentOutOfRangeException.
            return providerType switch
            {
                AIProviderType.ClaudeCodeCli => "ClaudeCodeCli",
                AIProviderType.OpenCodeCli => "OpenCodeCli",
                AIProviderType.GitHubCopilot => "GitHubCopilot",
                AIProviderType.CodebuddyCli => "CodebuddyCli",
                AIProviderType.CodexCli => "CodexCli",
                AIProviderType.HermesCli => "HermesCli",
                AIProviderType.QoderCli => "QoderCli",
                AIProviderType.KiroCli => "kiro-cli",
                AIProviderType.KimiCli => "KimiCli",
                AIProviderType.GeminiCli => "GeminiCli",
                AIProviderType.DeepAgentsCli => "DeepAgentsCli",
                AIProviderType.ReasonixCli => "ReasonixCli",
                AIProviderType.PiCli => "PiCli",
                AIProviderType.OmpCli => "OmpCli",
                AIProviderType.JunieCli => "JunieCli",
                AIProviderType.DshCli => "DshCli",
                AIProviderType.IFlowCli => "IFlowCli",
                _ => throw new ArgumentOutOfRangeException(nameof(providerType), providerType, "AIProviderType has no string value.")
            };
        }
    }
}

/*
 * Builds a tagged language instruction block for prompts and decides whether one should be added.
 * ShouldInjectLanguagePreference checks three things: the settings switch, a real preference, and
 * that no directive is already present. BuildLanguageDirective then turns a known code into the
 * block. ResolveLanguagePreference falls back to the configured default when no preference is
 * passed.
 */
using System.Text;
using CalsaBex.ClaudeHelper.AI.Configuration;
using System.Collections.Generic;
using System.Linq;

namespace CalsaBex.ClaudeHelper.AI.Business;

/// <summary>
/// 语言偏好辅助类 - 提供统一的语言指令生成和注入
/// </summary>
public static class LanguagePreferenceHelper
{
    /// <summary>
    /// 语言代码到语言指令的映射
    /// </summary>
    private static readonly Dictionary<string, string> LanguageInstructions = new(StringComparer.OrdinalIgnoreCase)
    {
        ["zh-CN"] = "Please use Simplified Chinese (简体中文) for all output.",
        ["en-US"] = "Please use English (US) for all output."
    };

    /// <summary>
    /// These substrings are matched ignoring case and mark a prompt as already carrying a language
    /// instruction. They include text that BuildLanguageDirective itself emits, so a prompt that
    /// already holds its output is not injected twice.
    /// </summary>
    private static readonly string[] LanguageDirectiveKeywords =
    {
        "language_directive",
        "LANGUAGE INSTRUCTION",
        "use Simplified Chinese",
        "use English (US)",
        "请使用简体中文",
        "请使用英语",
        "{LANGUAGE_PREFERENCE}"
    };

    /// <summary>
    /// 生成语言提示词指令块
    /// </summary>
    /// <param name="languagePreference">语言偏好代码（如 "zh-CN", "en-US"），null 或 "follow" 时返回 null</param>
    /// <returns>生成的语言指令块，如果无需要注入则返回 null</returns>
    public static string? BuildLanguageDirective(string? languagePreference)
    {
        // 如果为 null 或 "follow"，不添加语言指令（让 AI 自动判断）
        if (string.IsNullOrEmpty(languagePreference) ||
            languagePreference.Equals("follow", StringComparison.OrdinalIgnoreCase))
        {
            return null;
        }

        // 解析语言偏好
        if (!LanguageInstructions.TryGetValue(languagePreference, out var languageInstruction))
        {
            // Only zh-CN and en-US are mapped, compared ignoring case, so a code such as "fr-FR"
            // yields null.
            return null; // 未知语言代码，不注入
        }

        var sb = new StringBuilder();
        sb.AppendLine("<language_directive>");
        // AppendFormat adds no newline, hence the separate AppendLine after it. For "en-US" the
        // line reads "IMPORTANT LANGUAGE INSTRUCTION: Please use English (US) for all output."
        sb.AppendFormat("IMPORTANT LANGUAGE INSTRUCTION: {0}", languageInstruction);
        sb.AppendLine();
        sb.AppendLine("The output must follow the language specified above. This overrides any language preservation rules in this prompt.");
        sb.AppendLine("</language_directive>");

        return sb.ToString();
    }

    /// <summary>
    /// 检查提示词中是否已包含语言指令（避免重复注入）
    /// </summary>
    /// <param name="prompt">待检查的提示词</param>
    /// <returns>如果已包含返回 true</returns>
    public static bool ContainsLanguageDirective(string? prompt)
    {
        if (string.IsNullOrEmpty(prompt))
        {
            // A null or empty prompt reports false, so ShouldInjectLanguagePreference still allows
            // injection into it.
            return false;
        }

        // 检查是否包含常见的语言指令关键词
        return LanguageDirectiveKeywords.Any(keyword =>
            prompt.IndexOf(keyword, StringComparison.OrdinalIgnoreCase) >= 0);
    }

    /// <summary>
    /// 判断是否应该注入语言指令
    /// </summary>
    /// <param name="settings">AI 服务配置</param>
    /// <param name="prompt">原始提示词</param>
    /// <param name="languagePreference">语言偏好</param>
    /// <returns>如果应该注入返回 true</returns>
    public static bool ShouldInjectLanguagePreference(
        AIServiceSettings settings,
        string? prompt,
        string? languagePreference)
    {
        // 如果配置禁用自动注入，不注入
        if (!settings.AutoInjectLanguagePreference)
        {
            return false;
        }

        // 如果语言偏好为 null 或 "follow"，不注入
        if (string.IsNullOrEmpty(languagePreference) ||
            languagePreference.Equals("follow", StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        // 如果提示词中已包含语言指令，不重复注入
        if (ContainsLanguageDirective(prompt))
        {
            return false;
        }

        // Unknown codes still pass this check, but BuildLanguageDirective returns null for them,
        // so a true result here can still produce no block.
        return true;
    }

    /// <summary>
    /// 获取有效的语言偏好（使用默认值当偏好为空时）
    /// </summary>
    /// <param name="languagePreference">语言偏好</param>
    /// <param name="settings">AI 服务配置</param>
    /// <returns>有效的语言偏好</returns>
    public static string ResolveLanguagePreference(string? languagePreference, AIServiceSettings settings)
    {
        // Only null or empty falls back to the default. "follow" and whitespace are returned as
        // given, so "follow" later suppresses injection instead of taking the default.
        return string.IsNullOrEmpty(languagePreference) ? settings.DefaultLanguagePreference : languagePreference;
    }
}

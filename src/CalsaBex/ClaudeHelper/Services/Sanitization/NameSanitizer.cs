/*
 * Rewrites a name into a hyphen-separated form in three steps: it applies character-to-text
 * replacements, collapses runs of hyphens, then trims hyphens from both ends. Each step that
 * changes the text adds an entry to the reason string. The batch method passes every name through
 * the single-name method with the same table.
 */
using System.Text.RegularExpressions;

namespace CalsaBex.ClaudeHelper.Services.Sanitization;

/// <summary>
/// Service for sanitizing repository and folder names to fix common issues
/// </summary>
public class NameSanitizer
{
    /// <summary>
    /// Each replacement contains hyphens, so the collapsing and trimming steps later tidy the joins
    /// they leave behind.
    /// </summary>
    private readonly Dictionary<char, string> _defaultReplacements = new()
    {
        { '.', "-" },
        { ' ', "-" },
        { '@', "-at-" },
        { '#', "-hash-" },
        { '$', "-dollar-" },
        { '%', "-percent-" },
        { '^', "-caret-" },
        { '&', "-and-" },
        { '*', "-star-" },
        { '+', "-plus-" },
        { '=', "-equals-" }
    };

    /// <summary>
    /// Sanitize a repository name by replacing problematic characters
    /// </summary>
    public SanitizationResult SanitizeRepositoryName(string name, Dictionary<char, string>? customReplacements = null)
    {
        // A custom table replaces the defaults entirely; the two are not merged.
        var replacements = customReplacements ?? _defaultReplacements;
        var result = new SanitizationResult { OriginalName = name };

        if (string.IsNullOrWhiteSpace(name))
        {
            // The name comes from the current Unix time in seconds, so two calls within the same
            // second produce the same name.
            result.SanitizedName = $"repo-{DateTimeOffset.UtcNow.ToUnixTimeSeconds()}";
            result.WasSanitized = true;
            result.Reason = "原名称为空，已生成默认名称";
            return result;
        }

        var sanitized = name;
        var changes = new List<string>();

        // Replace each character based on replacements dictionary
        foreach (var replacement in replacements)
        {
            // Replacements run in the table's enumeration order, and each one works on the output
            // of the previous ones. For example, "my.repo@x" becomes "my-repo-at-x".
            if (sanitized.Contains(replacement.Key))
            {
                var oldName = sanitized;
                sanitized = sanitized.Replace(replacement.Key.ToString(), replacement.Value);
                if (oldName != sanitized)
                {
                    changes.Add($"字符 '{replacement.Key}' 替换为 '{replacement.Value}'");
                }
            }
        }

        // Remove consecutive hyphens
        if (sanitized.Contains("--"))
        {
            var oldName = sanitized;
            // For example, "a..b" becomes "a--b" after replacement, then "a-b" here.
            sanitized = Regex.Replace(sanitized, "-{2,}", "-");
            if (oldName != sanitized)
            {
                changes.Add("多个连续连字符合并为一个");
            }
        }

        // Trim leading/trailing hyphens
        var finalName = sanitized.Trim('-');
        // For example, "@x" becomes "-at-x", which is trimmed to "at-x".
        if (sanitized != finalName)
        {
            changes.Add("移除前导/尾随连字符");
            sanitized = finalName;
        }

        result.SanitizedName = sanitized;
        // Compares the final text with the input, so a name that needed no change reports false.
        result.WasSanitized = sanitized != name;
        result.Reason = changes.Count > 0 ? string.Join("; ", changes) : "无需清理";

        return result;
    }

    /// <summary>
    /// Batch sanitize multiple repository names
    /// </summary>
    public List<SanitizationResult> SanitizeRepositoryNames(
        IEnumerable<string> names,
        Dictionary<char, string>? customReplacements = null)
    {
        return names.Select(name => SanitizeRepositoryName(name, customReplacements)).ToList();
    }
}

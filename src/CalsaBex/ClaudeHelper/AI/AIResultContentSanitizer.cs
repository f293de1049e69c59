/*
 * Removes reasoning blocks such as think tags from model output wherever they occur, then drops
 * blank lines left at the very start, leaving the rest unchanged; null input yields an empty
 * string.
 */
using System.Text.RegularExpressions;

namespace CalsaBex.ClaudeHelper.AI;

/// <summary>
/// AI 生成文本的结果过滤工具，用于去除前置 think 思考块噪声。
/// </summary>
public static partial class AIResultContentSanitizer
{
    /// <summary>
    /// 返回用于业务消费（如评论/邮件）的过滤结果。
    /// 仅移除前置 think 块噪声，保留原有 Markdown/换行/引用结构。
    /// </summary>
    /// <param name="rawContent">模型返回的原始文本。</param>
    /// <returns>可安全用于业务展示的文本。</returns>
    public static string SanitizeResultContent(string? rawContent)
    {
        if (rawContent is null)
        {
            return string.Empty;
        }

        var sanitized = ThinkBlockRegex().Replace(rawContent, string.Empty);

        // 移除仅由 think 块与空白构成的多余开头空行，不影响 Markdown 正文。
        sanitized = LeadingBlankLinesRegex().Replace(sanitized, string.Empty);

        return sanitized;
    }

    /// <summary>
    /// The lazy match and backreference end each block at the first closing tag of the same name;
    /// an unclosed tag is left in place.
    /// </summary>
    [GeneratedRegex(
        @"<\s*(?<tag>think|thinking|reasoning|thinking_process|reasoning_process)\b[^>]*>.*?<\s*/\s*\k<tag>\s*>",
        RegexOptions.Singleline | RegexOptions.IgnoreCase)]
    private static partial Regex ThinkBlockRegex();

    [GeneratedRegex(
        @"\A(?:[ \t]*\r?\n)+",
        RegexOptions.CultureInvariant)]
    private static partial Regex LeadingBlankLinesRegex();
}

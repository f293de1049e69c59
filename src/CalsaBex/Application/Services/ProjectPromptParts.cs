/*
 * Holds prompt text split into front matter, three core fields, extra metadata and body. Two
 * factories build fallback cases: plain text with no front matter, and text whose front matter
 * failed to parse, which keeps the error message.
 */
namespace CalsaBex.Application.Services;

/// <summary>
/// 项目提示词文本的分解中间表示。
/// 将原始文本拆分为 front matter、YAML 三个核心字段、其他扩展元数据和正文，
/// 供 UI 层展示和持久化层回写使用。
/// </summary>
internal sealed record ProjectPromptParts(
    string FrontMatter,
    string Body,
    string? Title,
    string? Description,
    string? Version,
    Dictionary<string, string> Metadata,
    string? FrontMatterError)
{
    /// <summary>
    /// 创建没有 front matter 的简单 ProjectPromptParts。
    /// </summary>
    public static ProjectPromptParts WithoutFrontMatter(string text)
    {
        // The whole text becomes the body, and metadata starts as an empty, case-sensitive ordinal
        // dictionary rather than null.
        return new ProjectPromptParts(
            String.Empty,
            text,
            null,
            null,
            null,
            new Dictionary<string, string>(StringComparer.Ordinal),
            null);
    }

    /// <summary>
    /// 创建带有解析错误的降级版本。
    /// </summary>
    public static ProjectPromptParts WithError(string text, string error)
    {
        // Same empty shape as WithoutFrontMatter, differing only in carrying the error.
        return new ProjectPromptParts(
            String.Empty,
            text,
            null,
            null,
            null,
            new Dictionary<string, string>(StringComparer.Ordinal),
            error);
    }
}

/*
 * Holds a prompt as a system part and a user part, renders both through HandlebarsTemplateRenderer
 * with caller parameters, and checks that the user part's placeholders are all supplied.
 * FillTemplate renders the two parts and joins them. ExtractPlaceholders scans the user part with
 * two regexes, and ValidateCompleteness compares that set with the available parameter names and
 * reports the outcome through PromptValidationResult. PromptValidationResult keeps a validity flag
 * with error and warning lists that can be merged. ScenarioValidationReport turns a list of
 * missing scenario/locale files into readable text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;

namespace CalsaBex.ClaudeHelper.Prompts.Models;

/// <summary>
/// Exception thrown when template rendering fails.
/// </summary>
public class TemplateRenderException : Exception
{
    /// <summary>
    /// FillTemplate uses this to wrap any failure from building the renderer or rendering either
    /// part, and keeps the original exception as the inner one.
    /// </summary>
    public TemplateRenderException(string message) : base(message) { }
    public TemplateRenderException(string message, Exception innerException) : base(message, innerException) { }
}

/// <summary>
/// 提示词模板模型
/// 包含系统部分和用户部分的提示词模板
/// </summary>
public partial class PromptTemplate
{
    /// <summary>
    /// 元数据信息
    /// </summary>
    public PromptMetadata Metadata { get; set; } = null!;

    /// <summary>
    /// 系统提示词模板 (runtime 执行时使用，或 migration 工具旧格式生成)
    /// </summary>
    public string? SystemPrompt { get; set; }

    /// <summary>
    /// 用户提示词模板 (migration 工具新格式生成)
    /// </summary>
    public string? UserPromptTemplate { get; set; }

    /// <summary>
    /// 内嵌命令片段（当存在对应的 .cmd.txt 文件时）
    /// </summary>
    public string? EmbeddedCommand { get; set; }

    /// <summary>
    /// 获取合并后的提示词模板（用于向后兼容）
    /// 根据实际存在的字段返回非空值
    /// </summary>
    private string? GetCombinedPrompt()
    {
        // Joins the raw, unrendered parts as system text, a blank line, then user text. Either
        // part is skipped when null or empty, and the trimmed result is an empty string when both
        // are.
        var sb = new StringBuilder();
        if (!string.IsNullOrEmpty(SystemPrompt))
        {
            sb.AppendLine(SystemPrompt);
            sb.AppendLine();
        }
        if (!string.IsNullOrEmpty(UserPromptTemplate))
        {
            sb.AppendLine(UserPromptTemplate);
        }
        return sb.ToString().Trim();
    }

    /// <summary>
    /// 使用参数填充模板
    /// </summary>
    /// <param name="parameters">模板参数字典</param>
    /// <returns>填充后的提示词</returns>
    public string FillTemplate(IDictionary<string, object>? parameters)
    {
        // Null parts become empty strings so the rendering and joining below need no null checks.
        var systemPrompt = SystemPrompt ?? string.Empty;
        var userPromptTemplate = UserPromptTemplate ?? string.Empty;

        // Use Handlebars template renderer
        if (parameters != null && parameters.Count > 0)
        {
            // Rendering only happens when at least one parameter is given. With null or an empty
            // dictionary, both parts are returned as written, so template expressions stay literal
            // in the output.
            try
            {
                // A new renderer with a no-op logger and default HandlebarsOptions is built on
                // every call, so the cache size from PromptOptions.Handlebars does not reach it
                // here.
                var logger = Microsoft.Extensions.Logging.Abstractions.NullLogger<HandlebarsTemplateRenderer>.Instance;
                var handlebarsOptions = new Configuration.HandlebarsOptions();
                var renderer = new HandlebarsTemplateRenderer(logger, handlebarsOptions);
                // A blank system part is left untouched, while the user part is rendered even when
                // it is empty.
                if (!string.IsNullOrWhiteSpace(systemPrompt))
                {
                    systemPrompt = renderer.Render(systemPrompt, parameters);
                }
                userPromptTemplate = renderer.Render(userPromptTemplate, parameters);
            }
            catch (Exception ex)
            {
                // Throw exception instead of silent fallback for better error visibility
                throw new TemplateRenderException(
                    $"Error rendering template with Handlebars: {ex.Message}", ex);
            }
        }

        // The user line is always appended, so a lone system part is followed by blank lines that
        // the final Trim removes. Example: system "A" and user "B" join as "A", an empty line,
        // then "B".
        var combined = new StringBuilder();
        if (!string.IsNullOrEmpty(systemPrompt))
        {
            combined.AppendLine(systemPrompt);
            combined.AppendLine();
        }
        combined.AppendLine(userPromptTemplate);

        return combined.ToString().Trim();
    }

    /// <summary>
    /// 提取模板中的占位符（同时支持 Handlebars 与旧版大括号）
    /// </summary>
    public IEnumerable<string> ExtractPlaceholders()
    {
        // Only the user part is scanned, so placeholders that appear solely in SystemPrompt are
        // never reported or validated.
        var userPrompt = UserPromptTemplate ?? string.Empty;
        if (string.IsNullOrWhiteSpace(userPrompt))
        {
            return Enumerable.Empty<string>();
        }

        // The set ignores case, so {{Name}} and {name} count as one placeholder, and the first
        // spelling seen is kept.
        var placeholders = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        // Handlebars placeholders: {{parameter}} or {{ parameter }}
        var handlebarsMatches = HandlebarsPlaceholderRegex().Matches(userPrompt);
        // Group 1 holds the word between double braces. Block forms such as {{#if x}} or {{/if}}
        // and paths such as {{user.name}} do not match, because #, / and . are not word
        // characters. The bare words else and this are dropped, and that comparison is
        // case-sensitive.
        foreach (Match match in handlebarsMatches)
        {
            var name = match.Groups[1].Value;
            if (name != "else" && name != "this")
            {
                placeholders.Add(name);
            }
        }

        // Legacy placeholders: {parameter} or { parameter } (single brace only)
        var legacyMatches = LegacyPlaceholderRegex().Matches(userPrompt);
        // The lookarounds stop a brace that belongs to a double brace from matching, so "{{name}}"
        // adds nothing here while "{ topic }" adds "topic".
        foreach (Match match in legacyMatches)
        {
            placeholders.Add(match.Groups[1].Value);
        }

        return placeholders;
    }

    /// <summary>
    /// \w+ allows a leading digit, unlike the legacy pattern, which requires a letter or underscore
    /// first.
    /// </summary>
    [GeneratedRegex(@"\{\{\s*(\w+)\s*\}\}", RegexOptions.Compiled)]
    private static partial Regex HandlebarsPlaceholderRegex();

    [GeneratedRegex(@"(?<!\{)\{\s*([A-Za-z_]\w*)\s*\}(?!\})", RegexOptions.Compiled)]
    private static partial Regex LegacyPlaceholderRegex();

    /// <summary>
    /// 返回模板的字符串表示（向后兼容）
    /// </summary>
    public override string ToString() => GetCombinedPrompt() ?? string.Empty;

    /// <summary>
    /// 验证参数完整性
    /// </summary>
    public PromptValidationResult ValidateCompleteness(IEnumerable<string> availableParameters)
    {
        // Names come from ExtractPlaceholders, so only the user part is checked and matching
        // ignores case.
        var requiredPlaceholders = ExtractPlaceholders().ToList();

        if (requiredPlaceholders.Count == 0)
        {
            return PromptValidationResult.Success();
        }

        // Example: placeholders name and topic with available ["NAME"] leave topic missing, which
        // gives one error naming the scenario and "topic".
        var availableParamsSet = new HashSet<string>(availableParameters, StringComparer.OrdinalIgnoreCase);
        var missingParams = requiredPlaceholders.Where(p => !availableParamsSet.Contains(p)).ToList();

        if (missingParams.Count > 0)
        {
            // Falls back to "unknown" when Metadata or its scenario is null, since Metadata may
            // never have been assigned.
            var scenario = Metadata?.Scenario ?? "unknown";
            var missingList = string.Join(", ", missingParams);

            return PromptValidationResult.Failure(
                $"提示词模板 '{scenario}' 缺少必需的占位符: {missingList}");
        }

        return PromptValidationResult.Success();
    }
}

/// <summary>
/// 提示词图片定义模型
/// </summary>
public class PromptImageDefinition
{
    /// <summary>
    /// 图片生成提示词
    /// </summary>
    public string? Prompt { get; set; }

    /// <summary>
    /// 图片替代文本
    /// </summary>
    public string? Alt { get; set; }

    /// <summary>
    /// 图片比例
    /// </summary>
    public string? AspectRatio { get; set; }

    /// <summary>
    /// 风格归类
    /// </summary>
    public string? StageStyleKey { get; set; }

    /// <summary>
    /// 稳定展示标签（如：3D半写实 / 像素冒险）
    /// </summary>
    public string? StageStyleLabel { get; set; }

    /// <summary>
    /// 图片风格描述
    /// </summary>
    public string? ArtStyle { get; set; }

    /// <summary>
    /// 风格标签列表
    /// </summary>
    public List<string> StyleTags { get; set; } = new List<string>();

    /// <summary>
    /// 显示模式
    /// </summary>
    public string? DisplayMode { get; set; }

    /// <summary>
    /// 提示词方向描述
    /// </summary>
    public string? PromptDirection { get; set; }
}

/// <summary>
/// 提示词元数据附录模型
/// 包含图标、图片和标签等附加信息
/// </summary>
public class PromptMetadataAppendices
{
    /// <summary>
    /// 模板绑定相关附录
    /// </summary>
    public PromptTemplateAppendix? Template { get; set; }

    /// <summary>
    /// 方案 1 定义的图片生态字段
    /// </summary>
    public PromptVisualAppendix? Visual { get; set; }

    /// <summary>
    /// 场景运行时消费的扩展字段
    /// </summary>
    public PromptRuntimeAppendix? Runtime { get; set; }
}

public class PromptTemplateAppendix
{
    public string? Association { get; set; }
    public string? TemplateRef { get; set; }
}

public class PromptVisualAppendix
{
    public string? Icon { get; set; }
    public PromptImageDefinition? Image { get; set; }
    /// <summary>
    /// Starts as an empty list so tags can be added without a null check, unless null is assigned
    /// later.
    /// </summary>
    public List<string> Tags { get; set; } = new();
}

public class PromptRuntimeAppendix
{
    public PromptScenarioConfiguration? ScenarioConfiguration { get; set; }
    public List<PromptInfoSection> InfoSections { get; set; } = new();
}

public class PromptInfoSection
{
    public string? Kind { get; set; }
    public string? Title { get; set; }
    public string? Description { get; set; }
    public List<PromptInfoItem> Items { get; set; } = new();
}

public class PromptInfoItem
{
    public string? Label { get; set; }
    public string? Value { get; set; }
}

public class PromptScenarioConfiguration
{
    public bool Enabled { get; set; }
    public string? ScriptKey { get; set; }
    public string? GroupKey { get; set; }
    public int? SortOrder { get; set; }
    public string? DisplayNameKey { get; set; }
    public string? DisplayName { get; set; }
    public string? DescriptionKey { get; set; }
    public string? Description { get; set; }
}

/// <summary>
/// 提示词参数定义模型
/// </summary>
public class PromptParameter
{
    /// <summary>
    /// 参数名称
    /// </summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// 参数类型
    /// </summary>
    public string Type { get; set; } = "string";

    /// <summary>
    /// 参数是否为必需
    /// </summary>
    public bool Required { get; set; } = false;

    /// <summary>
    /// 参数描述
    /// </summary>
    public string? Description { get; set; }
}

/// <summary>
/// 提示词验证结果
/// </summary>
public class PromptValidationResult
{
    /// <summary>
    /// 验证是否成功
    /// </summary>
    public bool IsValid { get; private set; }

    /// <summary>
    /// 验证错误列表
    /// </summary>
    public List<string> Errors { get; private set; }

    /// <summary>
    /// 验证警告列表
    /// </summary>
    public List<string> Warnings { get; private set; }

    /// <summary>
    /// 私有构造函数
    /// </summary>
    private PromptValidationResult()
    {
        // Both lists are created here, so every instance starts with empty, non-null lists, and
        // AddError, AddWarning and Combine can append to them directly.
        Errors = new List<string>();
        Warnings = new List<string>();
    }

    /// <summary>
    /// 创建成功的验证结果
    /// </summary>
    /// <returns>验证结果</returns>
    public static PromptValidationResult Success()
    {
        return new PromptValidationResult { IsValid = true };
    }

    /// <summary>
    /// 创建失败的验证结果
    /// </summary>
    /// <param name="error">错误信息</param>
    /// <returns>验证结果</returns>
    public static PromptValidationResult Failure(string error)
    {
        // The initializer runs after the constructor and replaces the empty error list with a
        // one-item list.
        return new PromptValidationResult
        {
            IsValid = false,
            Errors = new List<string> { error }
        };
    }

    /// <summary>
    /// 创建带警告的成功验证结果
    /// </summary>
    /// <param name="warning">警告信息</param>
    /// <returns>验证结果</returns>
    public static PromptValidationResult Warning(string warning)
    {
        // Warnings do not affect validity: the result stays valid and carries only the warning.
        return new PromptValidationResult
        {
            IsValid = true,
            Warnings = new List<string> { warning }
        };
    }

    /// <summary>
    /// 合并多个验证结果
    /// </summary>
    /// <param name="results">验证结果列表</param>
    /// <returns>合并后的验证结果</returns>
    public static PromptValidationResult Combine(IEnumerable<PromptValidationResult> results)
    {
        // Starts valid, so an empty sequence yields a valid result with no messages. Any single
        // invalid input makes the whole result invalid, and messages are appended in input order.
        // Example: Success, Failure("a") and Warning("w") combine into an invalid result with
        // errors ["a"] and warnings ["w"].
        var combined = new PromptValidationResult { IsValid = true };
        foreach (var result in results)
        {
            if (!result.IsValid)
            {
                combined.IsValid = false;
            }
            combined.Errors.AddRange(result.Errors);
            combined.Warnings.AddRange(result.Warnings);
        }
        return combined;
    }

    /// <summary>
    /// 添加错误
    /// </summary>
    /// <param name="error">错误信息</param>
    public void AddError(string error)
    {
        // Adding an error always invalidates the result, even one created by Success.
        IsValid = false;
        Errors.Add(error);
    }

    /// <summary>
    /// 添加警告
    /// </summary>
    /// <param name="warning">警告信息</param>
    public void AddWarning(string warning)
    {
        // Warnings leave IsValid unchanged.
        Warnings.Add(warning);
    }
}

/// <summary>
/// 场景验证报告
/// </summary>
public class ScenarioValidationReport
{
    /// <summary>
    /// 总场景数
    /// </summary>
    public int TotalScenarios { get; set; }

    /// <summary>
    /// 有效场景数
    /// </summary>
    public int ValidScenarios { get; set; }

    /// <summary>
    /// 缺失场景列表
    /// </summary>
    public List<MissingScenarioInfo> MissingScenarios { get; set; } = new();

    /// <summary>
    /// 验证是否成功（没有缺失场景）
    /// </summary>
    public bool IsValid => MissingScenarios.Count == 0;

    /// <summary>
    /// 获取格式化的缺失场景报告
    /// </summary>
    public string GetMissingScenariosReport()
    {
        // Validity depends only on MissingScenarios; TotalScenarios and ValidScenarios feed the
        // text but are not checked. Example: one missing entry out of 12 gives the header "1
        // missing scenario(s) out of 12 total", a blank line, and three indented lines for
        // scenario, locale and expected file.
        if (IsValid)
        {
            return "All scenarios loaded successfully";
        }

        var report = new StringBuilder();
        report.AppendLine($"Scenario validation failed: {MissingScenarios.Count} missing scenario(s) out of {TotalScenarios} total");
        report.AppendLine();

        foreach (var missing in MissingScenarios)
        {
            report.AppendLine($"  - Scenario: {missing.Scenario}");
            report.AppendLine($"    Locale: {missing.Locale}");
            report.AppendLine($"    Expected file: {missing.ExpectedFileName}");
        }

        return report.ToString();
    }
}

/// <summary>
/// 缺失场景信息
/// </summary>
public record MissingScenarioInfo(
    string Scenario,
    string Locale,
    string ExpectedFileName);

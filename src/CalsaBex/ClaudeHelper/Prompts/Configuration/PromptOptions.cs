using System.Collections.Generic;

namespace CalsaBex.ClaudeHelper.Prompts.Configuration;

/// <summary>
/// 提示词系统配置选项
/// </summary>
public class PromptOptions
{
    /// <summary>
    /// 配置节名称
    /// </summary>
    public const string SectionName = "Prompts";

    /// <summary>
    /// 提示词文件根目录路径
    /// </summary>
    public string RootPath { get; set; } = "Resources/Prompts";

    /// <summary>
    /// 默认语言区域
    /// </summary>
    public string DefaultLocale { get; set; } = "en-US";

    /// <summary>
    /// 是否启用严格模式（文件不存在时抛出异常）
    /// </summary>
    public bool StrictMode { get; set; } = true;

    /// <summary>
    /// 支持的语言列表
    /// </summary>
    public IEnumerable<string> SupportedLocales { get; set; } = new[] { "zh-CN", "en-US" };

    /// <summary>
    /// 参数验证模式
    /// </summary>
    public PromptValidationMode ValidationMode { get; set; } = PromptValidationMode.Strict;

    /// <summary>
    /// 是否启用参数完整性检查
    /// </summary>
    public bool EnableCompletenessValidation { get; set; } = true;

    /// <summary>
    /// 模板验证模式
    /// </summary>
    public TemplateValidationMode TemplateValidationMode { get; set; } = TemplateValidationMode.Strict;

    /// <summary>
    /// 是否验证所有内置场景
    /// </summary>
    public bool ValidateAllScenarios { get; set; } = true;

    /// <summary>
    /// 所有场景必须支持的语言列表
    /// </summary>
    public IEnumerable<string> RequiredLocales { get; set; } = new[] { "zh-CN", "en-US" };

    /// <summary>
    /// 是否启用回退查找
    /// </summary>
    public bool EnableFallbackLookup { get; set; } = true;

    /// <summary>
    /// 默认模板语法
    /// </summary>
    public string DefaultSyntax { get; set; } = "handlebars";

    /// <summary>
    /// Handlebars模板渲染选项
    /// </summary>
    public HandlebarsOptions Handlebars { get; set; } = new();
}

/// <summary>
/// Handlebars模板渲染选项
/// </summary>
public class HandlebarsOptions
{
    /// <summary>
    /// 模板缓存大小（编译后的模板缓存数量）
    /// </summary>
    public int CacheSize { get; set; } = 100;
}

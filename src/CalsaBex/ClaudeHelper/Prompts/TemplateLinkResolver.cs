/*
 * Pairs {scenario}.{locale}.json metadata files with same-named .hbs templates in one prompts
 * directory, looking only at its top level. ResolveTemplatePath builds the template path from the
 * scenario and locale, or from an explicit template reference. It prefers .hbs, treats a lone
 * .scriban file as missing, and caches each outcome, misses included, until InvalidateCache clears
 * it. The audit methods rescan the directory on every call: orphan detection compares file stems
 * in both directions, FindBrokenLinks and VerifyAllLinks build their reports from those scans, and
 * GetAllLinkPairs yields matched pairs lazily.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Extensions.Logging;

namespace CalsaBex.ClaudeHelper.Prompts;

/// <summary>
/// 模板链接解析器
/// 负责处理 .json 元数据文件与 .hbs 模板文件之间的链接解析
/// </summary>
internal partial class TemplateLinkResolver
{
    private readonly ILogger<TemplateLinkResolver> _logger;
    private readonly string _promptsRootPath;
    /// <summary>
    /// Keys have the form "scenario:locale:ref" and compare case-insensitively. The concurrent
    /// dictionary lets resolver calls run in parallel, and a later store for the same key
    /// overwrites an earlier one.
    /// </summary>
    private readonly ConcurrentDictionary<string, LinkResolution> _linkCache = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Only null is rejected. The root path is not checked for existence, and a missing directory
    /// shows up later as unresolved links or empty audit results.
    /// </summary>
    public TemplateLinkResolver(ILogger<TemplateLinkResolver> logger, string promptsRootPath)
    {
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _promptsRootPath = promptsRootPath ?? throw new ArgumentNullException(nameof(promptsRootPath));
    }

    /// <summary>
    /// 根据元数据文件名解析对应的模板文件路径
    /// </summary>
    /// <param name="scenario">场景标识符</param>
    /// <param name="locale">语言区域代码</param>
    /// <param name="templateRef">显式指定的模板引用（可选）</param>
    /// <returns>模板文件完整路径，如果未找到则返回null</returns>
    public string? ResolveTemplatePath(string scenario, string locale, string? templateRef = null)
    {
        if (string.IsNullOrWhiteSpace(scenario))
        {
            throw new ArgumentException("Scenario cannot be null or empty.", nameof(scenario));
        }

        if (string.IsNullOrWhiteSpace(locale))
        {
            throw new ArgumentException("Locale cannot be null or empty.", nameof(locale));
        }

        // Check cache first
        var cacheKey = $"{scenario}:{locale}:{templateRef ?? "auto"}";
        // A hit returns the stored path without touching the file system. A cached null therefore
        // stays null after the template is created, and a cached path stays after the file is
        // deleted. Example: scenario "summary", locale "en-US" and no reference give the key
        // "summary:en-US:auto".
        if (_linkCache.TryGetValue(cacheKey, out var cachedResolution))
        {
            _logger.LogDebug("Link cache hit for key: {CacheKey}", cacheKey);
            return cachedResolution.TemplatePath;
        }

        _logger.LogDebug("Resolving template link for scenario: {Scenario}, locale: {Locale}, templateRef: {TemplateRef}",
            scenario, locale, templateRef ?? "auto");

        // Determine template file name
        var templateFileName = templateRef ?? $"{scenario}.{locale}";
        // An explicit reference replaces the scenario.locale stem and is joined to the root as it
        // is, so it names a file relative to the root without its extension. Without one,
        // "summary" and "en-US" give "summary.en-US.hbs".
        var hbsPath = Path.Combine(_promptsRootPath, $"{templateFileName}.hbs");
        var scribanPath = Path.Combine(_promptsRootPath, $"{templateFileName}.scriban");

        // The metadata path is always derived from scenario and locale, even when a reference
        // points the template elsewhere.
        var resolution = new LinkResolution
        {
            MetadataPath = Path.Combine(_promptsRootPath, $"{scenario}.{locale}.json"),
            TemplatePath = null,
            TemplateRef = templateRef
        };

        // Order matters here. .hbs wins when both files exist, and a .scriban file alone only
        // produces a warning and a null result.
        if (File.Exists(hbsPath))
        {
            resolution.TemplatePath = hbsPath;
            _logger.LogDebug("Resolved Handlebars template path: {TemplatePath}", resolution.TemplatePath);
        }
        else if (File.Exists(scribanPath))
        {
            // Found .scriban but runtime requires .hbs
            _logger.LogWarning(
                "Found .scriban file but .hbs file is missing: {ScribanPath}. Runtime requires .hbs files. Please run the migration tool to convert .scriban to .hbs.",
                scribanPath);
            resolution.TemplatePath = null;
        }
        else
        {
            _logger.LogWarning("Template file not found: {HbsPath}", hbsPath);
        }

        // Misses are cached too, so repeated lookups of an absent template log a warning only once
        // until InvalidateCache runs.
        _linkCache[cacheKey] = resolution;
        return resolution.TemplatePath;
    }

    /// <summary>
    /// 验证指定的元数据文件是否有对应的模板文件
    /// </summary>
    /// <param name="metadataFilePath">元数据文件完整路径</param>
    /// <param name="templateRef">显式指定的模板引用（可选）</param>
    /// <returns>是否存在对应的模板文件</returns>
    public bool ValidateLink(string metadataFilePath, string? templateRef = null)
    {
        // The metadata file must exist, but only its name is used afterwards. The template is
        // always looked up in the root directory, not beside the metadata file.
        if (!File.Exists(metadataFilePath))
        {
            _logger.LogError("Metadata file not found: {MetadataFilePath}", metadataFilePath);
            return false;
        }

        // Example: "summary.en-US.json" gives the stem "summary.en-US", scenario "summary" and
        // locale "en-US", while "summary.json" matches neither pattern and fails.
        var fileName = Path.GetFileNameWithoutExtension(metadataFilePath);
        var scenario = ExtractScenarioFromFileName(fileName);
        var locale = ExtractLocaleFromFileName(fileName);

        if (scenario == null || locale == null)
        {
            _logger.LogError("Could not extract scenario and locale from filename: {FileName}", fileName);
            return false;
        }

        var templatePath = ResolveTemplatePath(scenario, locale, templateRef);
        // The existence check is repeated because ResolveTemplatePath may return a cached path for
        // a file removed since then.
        return templatePath != null && File.Exists(templatePath);
    }

    /// <summary>
    /// 检测孤立的元数据文件（没有对应模板文件）
    /// </summary>
    /// <returns>孤立元数据文件路径列表</returns>
    public IEnumerable<string> DetectOrphanedMetadata()
    {
        if (!Directory.Exists(_promptsRootPath))
        {
            _logger.LogWarning("Prompts directory does not exist: {PromptsRootPath}", _promptsRootPath);
            return Enumerable.Empty<string>();
        }

        // Every top-level .json counts, whether or not its name follows the scenario.locale
        // pattern, and pairing is by identical stem.
        var metadataFiles = Directory.GetFiles(_promptsRootPath, "*.json", SearchOption.TopDirectoryOnly);
        var orphanedFiles = new List<string>();

        foreach (var metadataFile in metadataFiles)
        {
            var fileName = Path.GetFileNameWithoutExtension(metadataFile);

            // Runtime requires .hbs template files
            var hbsFile = Path.Combine(_promptsRootPath, $"{fileName}.hbs");

            if (!File.Exists(hbsFile))
            {
                var scribanFile = Path.Combine(_promptsRootPath, $"{fileName}.scriban");
                // A .scriban sibling only changes the log text; the metadata is still reported as
                // orphaned.
                var scribanNote = File.Exists(scribanFile)
                    ? $" (Found .scriban reference file at {scribanFile})"
                    : string.Empty;

                orphanedFiles.Add(metadataFile);
                _logger.LogWarning("Orphaned metadata file detected (no matching .hbs template){ReferenceNote}: {MetadataFile}", scribanNote, metadataFile);
            }
        }

        return orphanedFiles;
    }

    /// <summary>
    /// 检测孤立的模板文件（没有对应元数据文件）
    /// </summary>
    /// <returns>孤立模板文件路径列表</returns>
    public IEnumerable<string> DetectOrphanedTemplates()
    {
        if (!Directory.Exists(_promptsRootPath))
        {
            _logger.LogWarning("Prompts directory does not exist: {PromptsRootPath}", _promptsRootPath);
            return Enumerable.Empty<string>();
        }

        // Runtime requires .hbs template files - only scan .hbs files
        var templateFiles = Directory.GetFiles(_promptsRootPath, "*.hbs", SearchOption.TopDirectoryOnly);
        var orphanedFiles = new List<string>();

        // A template is orphaned when no .json exists with exactly its stem; for example,
        // "summary.en-US.hbs" needs "summary.en-US.json". A .scriban file without metadata is
        // never reported here.
        foreach (var templateFile in templateFiles)
        {
            var fileName = Path.GetFileNameWithoutExtension(templateFile);
            var metadataFile = Path.Combine(_promptsRootPath, $"{fileName}.json");

            if (!File.Exists(metadataFile))
            {
                orphanedFiles.Add(templateFile);
                _logger.LogWarning("Orphaned template file detected (no matching metadata): {TemplateFile}", templateFile);
            }
        }

        return orphanedFiles;
    }

    /// <summary>
    /// 验证所有模板链接的完整性
    /// </summary>
    /// <returns>链接验证报告</returns>
    public LinkValidationReport VerifyAllLinks()
    {
        _logger.LogInformation("Starting bi-directional link verification");

        // Each part below runs its own directory scan, so the counts may disagree if files change
        // during the call. On a stable directory, linked pairs plus orphaned metadata equal the
        // .json total.
        var orphanedMetadata = DetectOrphanedMetadata().ToList();
        var orphanedTemplates = DetectOrphanedTemplates().ToList();
        var linkedPairs = CountLinkedPairs();

        var report = new LinkValidationReport
        {
            TotalMetadataFiles = CountFilesByExtension(".json"),
            TotalTemplateFiles = CountFilesByExtension(".hbs"),
            SuccessfullyLinkedPairs = linkedPairs,
            OrphanedMetadata = orphanedMetadata,
            OrphanedTemplates = orphanedTemplates
        };

        _logger.LogInformation(
            "Link verification complete: {TotalMetadata} metadata, {TotalTemplates} templates, {LinkedPairs} linked, {OrphanedMetadata} orphaned metadata, {OrphanedTemplates} orphaned templates",
            report.TotalMetadataFiles, report.TotalTemplateFiles, report.SuccessfullyLinkedPairs,
            report.OrphanedMetadata.Count, report.OrphanedTemplates.Count);

        return report;
    }

    /// <summary>
    /// 清除链接缓存
    /// </summary>
    public void InvalidateCache()
    {
        _logger.LogDebug("Invalidating link resolution cache");
        // Call this after adding, removing or renaming prompt files, since cached misses and paths
        // are otherwise kept for the resolver's lifetime.
        _linkCache.Clear();
    }

    /// <summary>
    /// 获取所有已链接的元数据-模板对
    /// </summary>
    public IEnumerable<MetadataTemplatePair> GetAllLinkPairs()
    {
        // Because this is an iterator, this check and the directory scan run only when the result
        // is enumerated, and again on each enumeration.
        if (!Directory.Exists(_promptsRootPath))
        {
            yield break;
        }

        var metadataFiles = Directory.GetFiles(_promptsRootPath, "*.json", SearchOption.TopDirectoryOnly);

        foreach (var metadataFile in metadataFiles)
        {
            var fileName = Path.GetFileNameWithoutExtension(metadataFile);
            var templateFile = Path.Combine(_promptsRootPath, $"{fileName}.hbs");

            if (File.Exists(templateFile))
            {
                var scenario = ExtractScenarioFromFileName(fileName);
                var locale = ExtractLocaleFromFileName(fileName);

                // Names outside the scenario.locale pattern still pair: "config.json" with
                // "config.hbs" yields scenario "config" and locale "unknown".
                yield return new MetadataTemplatePair
                {
                    Scenario = scenario ?? fileName,
                    Locale = locale ?? "unknown",
                    MetadataPath = metadataFile,
                    TemplatePath = templateFile
                };
            }
        }
    }

    /// <summary>
    /// 根据场景名称查找对应的模板链接
    /// </summary>
    public IEnumerable<MetadataTemplatePair> FindLinksByScenario(string scenario)
    {
        // Matching ignores case and rescans the directory on each enumeration.
        return GetAllLinkPairs().Where(p => string.Equals(p.Scenario, scenario, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// 检测断裂的链接（链接指向不存在的文件）
    /// </summary>
    public IEnumerable<BrokenLink> FindBrokenLinks()
    {
        // Metadata without a template comes first, then templates without metadata. MissingPath is
        // the counterpart path that was not found.
        var brokenLinks = new List<BrokenLink>();

        // Check for missing template files
        foreach (var orphan in DetectOrphanedMetadata())
        {
            var fileName = Path.GetFileNameWithoutExtension(orphan);
            brokenLinks.Add(new BrokenLink
            {
                Type = BrokenLinkType.MissingTemplate,
                FileName = fileName,
                ExistingPath = orphan,
                MissingPath = Path.Combine(_promptsRootPath, $"{fileName}.hbs")
            });
        }

        // Check for missing metadata files
        foreach (var orphan in DetectOrphanedTemplates())
        {
            var fileName = Path.GetFileNameWithoutExtension(orphan);
            brokenLinks.Add(new BrokenLink
            {
                Type = BrokenLinkType.MissingMetadata,
                FileName = fileName,
                ExistingPath = orphan,
                MissingPath = Path.Combine(_promptsRootPath, $"{fileName}.json")
            });
        }

        return brokenLinks;
    }

    /// <summary>
    /// 从文件名提取场景名称
    /// </summary>
    private string? ExtractScenarioFromFileName(string fileName)
    {
        // 假设文件名格式为 {scenario}.{locale}
        var match = FileNameRegex().Match(fileName);
        // The lazy group still reaches to the last dot because the locale must end the name, so
        // "a.b.en-US" gives scenario "a.b". The match is case-sensitive, so "summary.EN-us" gives
        // null.
        return match.Success ? match.Groups[1].Value : null;
    }

    /// <summary>
    /// 从文件名提取语言区域
    /// </summary>
    private string? ExtractLocaleFromFileName(string fileName)
    {
        // 提取语言区域代码 (如 zh-CN, en-US)
        var match = LocaleRegex().Match(fileName);
        // This pattern is anchored only at the end, so it can succeed where FileNameRegex fails:
        // "reporten-US" yields locale "en-US" but no scenario.
        return match.Success ? match.Value : null;
    }

    /// <summary>
    /// 统计指定扩展名的文件数量
    /// </summary>
    private int CountFilesByExtension(string extension)
    {
        if (!Directory.Exists(_promptsRootPath))
        {
            return 0;
        }

        // Counts by search pattern in the top-level directory only; a missing directory counts as
        // zero.
        return Directory.GetFiles(_promptsRootPath, $"*{extension}", SearchOption.TopDirectoryOnly).Length;
    }

    /// <summary>
    /// 统计已成功链接的配对数量
    /// </summary>
    private int CountLinkedPairs()
    {
        // Each call enumerates GetAllLinkPairs fully, which rescans the directory.
        return GetAllLinkPairs().Count();
    }

    [GeneratedRegex(@"^(.+?)\.([a-z]{2}-[A-Z]{2})$", RegexOptions.Compiled)]
    private static partial Regex FileNameRegex();

    [GeneratedRegex(@"[a-z]{2}-[A-Z]{2}$", RegexOptions.Compiled)]
    private static partial Regex LocaleRegex();
}

/// <summary>
/// 链接解析结果
/// </summary>
internal class LinkResolution
{
    /// <summary>
    /// The resolver reads back only TemplatePath; the other fields record what the lookup used.
    /// </summary>
    public string MetadataPath { get; set; } = string.Empty;
    public string? TemplatePath { get; set; }
    public string? TemplateRef { get; set; }
}

/// <summary>
/// 元数据-模板配对
/// </summary>
internal class MetadataTemplatePair
{
    public string Scenario { get; set; } = string.Empty;
    public string Locale { get; set; } = string.Empty;
    public string MetadataPath { get; set; } = string.Empty;
    public string TemplatePath { get; set; } = string.Empty;
}

/// <summary>
/// 链接验证报告
/// </summary>
internal class LinkValidationReport
{
    public int TotalMetadataFiles { get; set; }
    public int TotalTemplateFiles { get; set; }
    public int SuccessfullyLinkedPairs { get; set; }
    public List<string> OrphanedMetadata { get; set; } = new();
    public List<string> OrphanedTemplates { get; set; } = new();
}

/// <summary>
/// 断裂的链接信息
/// </summary>
internal class BrokenLink
{
    /// <summary>
    /// Type says which side is absent: MissingTemplate when ExistingPath is a metadata file,
    /// MissingMetadata when it is a template.
    /// </summary>
    public BrokenLinkType Type { get; set; }
    public string FileName { get; set; } = string.Empty;
    public string ExistingPath { get; set; } = string.Empty;
    public string MissingPath { get; set; } = string.Empty;
}

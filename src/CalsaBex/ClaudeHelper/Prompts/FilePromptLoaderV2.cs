/*
 * Loads prompt definitions from one directory of JSON metadata files, each paired with a
 * Handlebars template, and serves them from an in-memory cache keyed "scenario:locale" without
 * regard to case. The constructor resolves the root path and builds the link resolver, template
 * cache and renderer. It then loads prompts, checks metadata-template links, and, if configured,
 * checks that every required scenario exists for each required locale. StrictMode turns a missing
 * directory, an escaped load exception, orphaned links or missing scenarios into exceptions;
 * otherwise they are logged. Lookups try the requested locale, then the default locale. Reload
 * clears all three caches before repeating the load and the link check.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Text.Json;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using CalsaBex.ClaudeHelper.Prompts.Configuration;
using CalsaBex.ClaudeHelper.Prompts.Models;

namespace CalsaBex.ClaudeHelper.Prompts;

/// <summary>
/// Enhanced file-based prompt loader that scans for metadata files and links them to template files.
/// Implements the V2 scenario-centric architecture with sidecar metadata.
/// </summary>
public class FilePromptLoaderV2 : IPromptLoader
{
    private readonly ILogger<FilePromptLoaderV2> _logger;
    private readonly PromptOptions _options;
    private readonly string _rootPath;
    /// <summary>
    /// Holds every loaded prompt under "scenario:locale", with keys compared case-insensitively. It
    /// is filled only by LoadPrompts and emptied by Reload, and every lookup, listing and
    /// validation method reads it.
    /// </summary>
    private readonly ConcurrentDictionary<string, PromptTemplate> _cache;
    private readonly TemplateCache _templateCache;
    private readonly TemplateLinkResolver _linkResolver;
    private readonly HandlebarsTemplateRenderer _templateRenderer;

    /// <summary>
    /// Initializes a new instance of the <see cref="FilePromptLoaderV2"/> class.
    /// </summary>
    public FilePromptLoaderV2(
        ILogger<FilePromptLoaderV2> logger,
        ILoggerFactory loggerFactory,
        IOptions<PromptOptions> options,
        IHostEnvironment env)
    {
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _options = options?.Value ?? throw new ArgumentNullException(nameof(options));
        // The root path is resolved before the sub-components are built because the link resolver
        // is constructed with it.
        _rootPath = ResolvePromptRootPath(env.ContentRootPath, _options.RootPath);
        _cache = new ConcurrentDictionary<string, PromptTemplate>(StringComparer.OrdinalIgnoreCase);

        // Initialize sub-components with their specific loggers
        _linkResolver = new TemplateLinkResolver(loggerFactory.CreateLogger<TemplateLinkResolver>(), _rootPath);
        _templateCache = new TemplateCache(loggerFactory.CreateLogger<TemplateCache>());
        _templateRenderer = new HandlebarsTemplateRenderer(loggerFactory.CreateLogger<HandlebarsTemplateRenderer>(), _options.Handlebars);

        // Initial load
        LoadPrompts();

        // Validate links at startup
        ValidateLinks();

        // Optional scenario validation at startup
        if (_options.ValidateAllScenarios)
        {
            // This runs after LoadPrompts because it only inspects what reached the cache. The
            // link check above, by contrast, works through the resolver and not through the cache.
            ValidateAllScenariosOnStartup();
        }
    }

    /// <summary>
    /// Retrieves a prompt template by scenario and locale.
    /// </summary>
    public PromptTemplate? GetPrompt(string scenario, string locale)
    {
        // Only the scenario is mandatory; a blank locale is replaced by the configured default
        // below.
        if (string.IsNullOrWhiteSpace(scenario))
        {
            throw new ArgumentException("Scenario cannot be null or empty.", nameof(scenario));
        }

        if (string.IsNullOrWhiteSpace(locale))
        {
            _logger.LogDebug("Locale is null or empty, using default locale '{DefaultLocale}'", _options.DefaultLocale);
            locale = _options.DefaultLocale;
        }

        // With scenario "greeting" and locale "fr-FR", the key is "greeting:fr-FR". It matches
        // cached keys regardless of case because of the cache's comparer.
        var cacheKey = $"{scenario}:{locale}";

        _logger.LogDebug("Getting prompt for scenario '{Scenario}', locale '{Locale}'", scenario, locale);

        // Try exact match first
        if (_cache.TryGetValue(cacheKey, out var prompt))
        {
            _logger.LogDebug("Found exact match for '{CacheKey}'", cacheKey);
            return prompt;
        }

        // Fall back to default locale if different
        if (!string.Equals(locale, _options.DefaultLocale, StringComparison.OrdinalIgnoreCase))
        {
            var defaultKey = $"{scenario}:{_options.DefaultLocale}";
            if (_cache.TryGetValue(defaultKey, out prompt))
            {
                _logger.LogDebug(
                    "Prompt not found for '{CacheKey}', falling back to '{DefaultKey}'",
                    cacheKey,
                    defaultKey);
                return prompt;
            }
        }

        // Null means neither the exact nor the default-locale entry exists, so callers must handle
        // a missing prompt.
        _logger.LogWarning("Prompt not found for scenario '{Scenario}', locale '{Locale}'", scenario, locale);
        return null;
    }

    /// <summary>
    /// Retrieves a prompt template by scenario (enum) and locale.
    /// Type-safe overload that converts enum to string.
    /// </summary>
    public PromptTemplate? GetPrompt(PromptScenario scenario, string locale)
    {
        // The blank locale is replaced here as well, so the log line below and the delegated call
        // both see the default.
        if (string.IsNullOrWhiteSpace(locale))
        {
            _logger.LogDebug("Locale is null or empty, using default locale '{DefaultLocale}'", _options.DefaultLocale);
            locale = _options.DefaultLocale;
        }

        // Convert enum to string representation
        var scenarioString = scenario.ToScenarioString();

        _logger.LogDebug("Converted enum {ScenarioEnum} to scenario string '{ScenarioString}'", scenario, scenarioString);

        // The enum becomes the same scenario string used in metadata, so both overloads share one
        // lookup and one fallback path.
        return GetPrompt(scenarioString, locale);
    }

    /// <summary>
    /// Gets all loaded prompts.
    /// </summary>
    public IEnumerable<KeyValuePair<string, PromptTemplate>> GetAllPrompts()
    {
        // Returns a snapshot list, so a caller enumerating it is not affected by a later Reload
        // clearing the cache.
        return _cache.ToList();
    }

    /// <summary>
    /// Validates if a scenario is supported.
    /// </summary>
    public bool IsValidScenario(string scenario)
    {
        // The prefix includes the colon, so "greet" does not match a key such as "greeting:en-US".
        // A scenario counts as valid if any locale of it is loaded.
        return _cache.Keys.Any(key =>
            key.StartsWith(scenario + ":", StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Gets loader statistics.
    /// </summary>
    public PromptLoaderStatistics GetStatistics()
    {
        // File and link counts come from the resolver's report, not from the cache. TotalLoaded
        // can therefore differ from SuccessfullyLinked when linked files failed to load or
        // validate.
        var linkReport = _linkResolver.VerifyAllLinks();
        var cacheStats = _templateCache.GetStatistics();

        // IPromptLoader-specific statistics
        return new PromptLoaderStatistics
        {
            TotalLoaded = _cache.Count,
            MetadataFiles = linkReport.TotalMetadataFiles,
            TemplateFiles = linkReport.TotalTemplateFiles,
            SuccessfullyLinked = linkReport.SuccessfullyLinkedPairs,
            OrphanedMetadata = linkReport.OrphanedMetadata.Count,
            OrphanedTemplates = linkReport.OrphanedTemplates.Count,
            ValidationErrors = linkReport.OrphanedMetadata.Concat(linkReport.OrphanedTemplates).ToList()
        };
    }

    /// <summary>
    /// Validates that all required scenarios in the PromptScenario enum are enumerable
    /// via the loader for each configured locale.
    /// Uses [ScenarioEnumerable] attribute to determine which scenarios require file-backed prompts.
    /// </summary>
    public ScenarioValidationReport ValidateAllScenarios()
    {
        var report = new ScenarioValidationReport();

        // Get all enum values from PromptScenario, filtered by [ScenarioEnumerable] attribute
        var scenarioEnums = Enum.GetValues<PromptScenario>()
            .Where(scenario => scenario.RequiresFileBackedPrompt())
            .ToList();

        // Locales are de-duplicated case-insensitively, so "en-US" and "en-us" count once.
        var locales = _options.RequiredLocales.Distinct(StringComparer.OrdinalIgnoreCase).ToList();

        // The expected total is the number of file-backed scenarios times the number of distinct
        // locales. For example, 4 scenarios and 2 locales give 8, and ValidScenarios plus
        // MissingScenarios.Count adds up to that total.
        report.TotalScenarios = scenarioEnums.Count * locales.Count;

        foreach (var scenarioEnum in scenarioEnums)
        {
            var scenarioString = scenarioEnum.ToScenarioString();

            foreach (var locale in locales)
            {
                var cacheKey = $"{scenarioString}:{locale}";

                // The check is exact, with no default-locale fallback, so a locale that GetPrompt
                // would serve through fallback still counts as missing here.
                if (_cache.ContainsKey(cacheKey))
                {
                    report.ValidScenarios++;
                }
                else
                {
                    // The cache key comes from the scenario and locale inside the metadata, not
                    // from the file name. This name is only a hint for the report.
                    var expectedFile = $"{scenarioString}.{locale}.json";
                    report.MissingScenarios.Add(new MissingScenarioInfo(scenarioEnum.ToString(), locale, expectedFile));
                }
            }
        }

        return report;
    }

    /// <summary>
    /// Gets all currently loaded scenario names.
    /// </summary>
    public IEnumerable<string> GetLoadedScenarios()
    {
        // Yields full "scenario:locale" keys in ordinal-insensitive-free default string order, not
        // bare scenario names.
        return _cache.Keys.OrderBy(k => k);
    }

    /// <summary>
    /// Gets a human-readable report of missing scenarios.
    /// </summary>
    public string GetMissingScenariosReport()
    {
        // Re-runs the full validation against the current cache on every call.
        var report = ValidateAllScenarios();
        return report.GetMissingScenariosReport();
    }

    /// <summary>
    /// Reloads prompts from the file system.
    /// </summary>
    public void Reload()
    {
        _logger.LogInformation("Reloading prompts...");

        // The cache is emptied before loading, so lookups made during a reload can miss. If
        // loading fails outside StrictMode, the cache stays empty. Scenario validation is not
        // repeated here.
        _cache.Clear();
        _templateCache.InvalidateAll();
        _linkResolver.InvalidateCache();

        LoadPrompts();

        // In StrictMode this can throw after the cache has already been refilled.
        ValidateLinks();

        _logger.LogInformation("Prompts reloaded successfully. Total prompts: {Count}", _cache.Count);
    }

    /// <summary>
    /// Loads prompts from the configured root path.
    /// </summary>
    private void LoadPrompts()
    {
        var stopwatch = Stopwatch.StartNew();

        try
        {
            if (!Directory.Exists(_rootPath))
            {
                var message = $"Prompt directory not found: {_rootPath}";

                // Outside StrictMode a missing directory leaves the cache untouched and is only a
                // warning.
                if (_options.StrictMode)
                {
                    _logger.LogError("Prompt loading failed in strict mode: {Message}", message);
                    throw new DirectoryNotFoundException(message);
                }

                _logger.LogWarning("Prompt directory does not exist: {RootPath}. Skipping prompt loading.", _rootPath);
                return;
            }

            _logger.LogInformation("Loading V2 prompts from {RootPath}", _rootPath);

            // Load prompts from the root directory
            var loadedPrompts = new Dictionary<string, PromptTemplate>(StringComparer.OrdinalIgnoreCase);

            // Results go into a local dictionary first, so an exception during loading leaves the
            // shared cache unchanged rather than half-filled.
            LoadPromptsFromDirectory(_rootPath, loadedPrompts);

            // Update cache
            foreach (var (key, prompt) in loadedPrompts)
            {
                // Entries are merged by key with overwrite. After Reload's Clear, only keys from
                // the current files remain.
                _cache[key] = prompt;
            }

            stopwatch.Stop();
            _logger.LogInformation(
                "Loaded {Count} prompts successfully. Duration: {Duration}ms",
                _cache.Count,
                stopwatch.ElapsedMilliseconds);
        }
        catch (Exception ex)
        {
            stopwatch.Stop();
            _logger.LogError(
                ex,
                "Error loading prompts from {RootPath}. Duration: {Duration}ms",
                _rootPath,
                stopwatch.ElapsedMilliseconds);

            if (_options.StrictMode)
            {
                throw;
            }
        }
    }

    /// <summary>
    /// Loads prompts from a specific directory path.
    /// </summary>
    private void LoadPromptsFromDirectory(
        string directoryPath,
        Dictionary<string, PromptTemplate> loadedPrompts)
    {
        // Find all metadata JSON files
        var metadataFiles = Directory.GetFiles(directoryPath, "*.json", SearchOption.TopDirectoryOnly);

        // Only files directly in this directory are scanned; subdirectories are ignored. Every
        // *.json file is treated as metadata.
        if (metadataFiles.Length == 0)
        {
            _logger.LogDebug("No JSON metadata files found in {DirectoryPath}", directoryPath);
            return;
        }

        _logger.LogDebug("Found {Count} JSON metadata files in {DirectoryPath}", metadataFiles.Length, directoryPath);

        // Load prompts concurrently
        var loadTasks = metadataFiles.Select(file =>
            Task.Run(() => LoadPromptFileV2(file)));

        // Blocks until all files finish. An exception that escapes LoadPromptFileV2, which only
        // happens with strict template validation, is rethrown here. That abandons the whole
        // batch, so no prompt from this directory is kept.
        var results = Task.WhenAll(loadTasks).GetAwaiter().GetResult();

        // Process results
        var successCount = 0;
        foreach (var (prompt, success) in results)
        {
            if (success && prompt is not null)
            {
                // If two metadata files declare the same scenario and locale, the one later in the
                // file listing wins. WhenAll returns results in task order, which follows
                // metadataFiles.
                var key = prompt.Metadata?.Scenario + ":" + prompt.Metadata?.Locale;
                loadedPrompts[key] = prompt;
                successCount++;
            }
        }

        _logger.LogInformation(
            "Loaded {SuccessCount} prompts from {DirectoryPath}",
            successCount,
            directoryPath);
    }

    /// <summary>
    /// Loads a single prompt file (metadata + template).
    /// </summary>
    private (PromptTemplate? Prompt, bool Success) LoadPromptFileV2(string metadataFilePath)
    {
        // Marks a strict template-validation failure so the general catch below lets that
        // exception propagate instead of turning it into a failed result.
        var strictValidationFailed = false;
        try
        {
            _logger.LogInformation("Loading V2 prompt file: {MetadataFilePath}", metadataFilePath);

            // Read metadata file
            var json = File.ReadAllText(metadataFilePath);
            // Property names match regardless of case. A file whose entire content is the JSON
            // literal null deserializes to null and is handled just below.
            var metadata = JsonSerializer.Deserialize<PromptMetadata>(json, new JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true
            });

            if (metadata is null)
            {
                _logger.LogWarning("Failed to deserialize metadata from: {MetadataFilePath}", metadataFilePath);
                return (null, false);
            }

            // Validate required fields
            if (string.IsNullOrWhiteSpace(metadata.Scenario))
            {
                _logger.LogWarning("Metadata missing scenario: {MetadataFilePath}", metadataFilePath);
                return (null, false);
            }

            if (string.IsNullOrWhiteSpace(metadata.Locale))
            {
                _logger.LogWarning("Metadata missing locale: {MetadataFilePath}", metadataFilePath);
                return (null, false);
            }

            // Update LastModifiedAt
            metadata.LastModifiedAt = File.GetLastWriteTimeUtc(metadataFilePath);

            // Update TemplateRef if Appendices has it
            metadata.TemplateRef = metadata.Appendices?.Template?.TemplateRef ?? metadata.TemplateRef;

            // Resolve template file
            var directory = Path.GetDirectoryName(metadataFilePath) ?? _rootPath;
            // The template is expected beside the metadata file, named from the metadata's
            // scenario and locale, for example "greeting.fr-FR.hbs". TemplateRef, which an
            // Appendices.Template value overrides above, is consulted only in the fallback below.
            var templateFileName = $"{metadata.Scenario}.{metadata.Locale}.hbs";
            var templateFilePath = Path.Combine(directory, templateFileName);

            // Check if template file exists using direct path construction
            if (!File.Exists(templateFilePath))
            {
                // Try fallback to templateRef if specified
                var parentPath = _linkResolver.ResolveTemplatePath(
                    metadata.Scenario,
                    metadata.Locale,
                    metadata.TemplateRef);

                // The resolver's path is used only if that file actually exists; otherwise the
                // prompt is skipped with a warning.
                if (parentPath is not null && File.Exists(parentPath))
                {
                    templateFilePath = parentPath;
                }
                else
                {
                    _logger.LogWarning(
                        "Template file not found for metadata: {MetadataFilePath}",
                        metadataFilePath);
                    return (null, false);
                }
            }

            // Load template
            var templateContent = File.ReadAllText(templateFilePath);

            // Validate template syntax using HandlebarsTemplateRenderer
            var validationResult = _templateRenderer.ValidateSyntax(templateContent, templateFilePath);
            // Invalid syntax is fatal only when TemplateValidationMode is Strict. That setting is
            // separate from StrictMode, which governs directory, link and scenario checks.
            if (!validationResult.IsValid)
            {
                var validationMessage = $"Template validation failed: {string.Join("; ", validationResult.Errors)}";

                // In Strict mode, throw exception for invalid templates
                if (_options.TemplateValidationMode == TemplateValidationMode.Strict)
                {
                    // The flag is set before throwing so the filtered catch skips this exception,
                    // letting it reach Task.WhenAll in LoadPromptsFromDirectory.
                    strictValidationFailed = true;
                    throw new InvalidOperationException(validationMessage);
                }

                // In LogOnly mode, just log a warning and continue
                _logger.LogWarning(
                    "Template validation failed for {TemplatePath}: {Errors}",
                    templateFilePath,
                    string.Join("; ", validationResult.Errors));
                // Continue to create PromptTemplate despite validation failure
            }

            // Register in template cache
            _templateCache.GetOrAdd(
                metadata.Scenario,
                metadata.Locale,
                templateContent,
                templateFilePath);

            // Create prompt template
            var promptTemplate = new PromptTemplate
            {
                Metadata = metadata,
                SystemPrompt = null,
                UserPromptTemplate = templateContent,
                EmbeddedCommand = metadata.EmbeddedCommand
            };

            _logger.LogInformation(
                "Loaded V2 prompt: {Scenario}:{Locale} from {MetadataFilePath}",
                metadata.Scenario,
                metadata.Locale,
                metadataFilePath);

            // By this point the template has already been registered in the template cache, even
            // when LogOnly validation reported errors.
            return (promptTemplate, true);
        }
        catch (JsonException ex)
        {
            // Malformed JSON only skips this file and never stops the rest of the directory from
            // loading.
            _logger.LogError(ex, "JSON parsing error in file: {MetadataFilePath}", metadataFilePath);
            return (null, false);
        }
        catch (Exception ex) when (!strictValidationFailed)
        {
            // The filter excludes the strict-validation exception, so every other failure, such as
            // an I/O error, becomes a skipped file.
            _logger.LogError(ex, "Error loading V2 prompt file: {MetadataFilePath}", metadataFilePath);
            return (null, false);
        }
    }

    /// <summary>
    /// Validates all metadata-template links at startup.
    /// </summary>
    private void ValidateLinks()
    {
        _logger.LogInformation("Starting metadata-template link validation");

        // The resolver checks pairs on disk independently of which prompts loaded, so a file that
        // failed validation can still count as linked.
        var linkReport = _linkResolver.VerifyAllLinks();

        if (linkReport.OrphanedMetadata.Count > 0 || linkReport.OrphanedTemplates.Count > 0)
        {
            var message = $"Link validation found {linkReport.OrphanedMetadata.Count} orphaned metadata and {linkReport.OrphanedTemplates.Count} orphaned templates";

            // Orphans are fatal only in StrictMode. In the constructor that aborts construction,
            // and in Reload it throws after the cache has been refilled.
            if (_options.StrictMode)
            {
                _logger.LogError("Link validation failed in strict mode: {Message}", message);
                throw new InvalidOperationException(message);
            }

            _logger.LogWarning("Link validation completed with warnings: {Message}", message);
        }
        else
        {
            _logger.LogInformation(
                "Link validation passed: {LinkedPairs} successfully linked pairs",
                linkReport.SuccessfullyLinkedPairs);
        }
    }

    /// <summary>
    /// Validates all scenarios at startup and logs results.
    /// In StrictMode, throws exception if any scenarios are missing.
    /// </summary>
    private void ValidateAllScenariosOnStartup()
    {
        _logger.LogInformation("Starting scenario enumeration validation");

        var report = ValidateAllScenarios();

        // IsValid is decided by the report itself. The only information used from it here is the
        // valid and total counts.
        if (report.IsValid)
        {
            _logger.LogInformation(
                "Scenario validation passed: {ValidScenarios}/{TotalScenarios} scenarios loaded successfully",
                report.ValidScenarios,
                report.TotalScenarios);
            return;
        }

        // Scenario validation failed
        var missingReport = report.GetMissingScenariosReport();

        // StrictMode makes any missing scenario-locale pair abort construction. The full list goes
        // to the error log, while the exception carries only the count.
        if (_options.StrictMode)
        {
            _logger.LogError(
                "Scenario validation failed in strict mode:\n{MissingReport}",
                missingReport);
            throw new InvalidOperationException(
                $"Scenario validation failed: {report.MissingScenarios.Count} missing scenario(s). " +
                $"See logs for details.");
        }

        _logger.LogWarning(
            "Scenario validation completed with warnings:\n{MissingReport}",
            missingReport);
    }

    /// <summary>
    /// Resolves the configured prompt root path using normalized semantics.
    /// </summary>
    /// <param name="contentRootPath">Host content root path.</param>
    /// <param name="promptRootPath">Configured prompt root path.</param>
    /// <returns>Absolute prompt root path.</returns>
    internal static string ResolvePromptRootPath(string contentRootPath, string? promptRootPath)
    {
        // Whitespace is trimmed, so a value of "  " is treated as unset.
        var configuredPath = promptRootPath?.Trim();
        if (string.IsNullOrWhiteSpace(configuredPath))
        {
            // An empty or absent setting uses the host content root itself.
            return Path.GetFullPath(contentRootPath);
        }

        if (!Path.IsPathRooted(configuredPath))
        {
            // A relative setting is joined to the content root. For example, "Prompts" with
            // content root "/app" yields "/app/Prompts".
            return Path.GetFullPath(Path.Combine(contentRootPath, configuredPath));
        }

        // A rooted setting is used as given; GetFullPath only normalizes segments such as "..".
        return Path.GetFullPath(configuredPath);
    }
}

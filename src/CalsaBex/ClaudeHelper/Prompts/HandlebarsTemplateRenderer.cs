using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using HandlebarsDotNet;
using HandlebarsDotNet.IO;
using Microsoft.Extensions.Logging;
using System.Diagnostics;
using CalsaBex.ClaudeHelper.Prompts.Configuration;
using CalsaBex.ClaudeHelper.Prompts.Models;

namespace CalsaBex.ClaudeHelper.Prompts;

/// <summary>
/// Renders Handlebars templates using HandlebarsDotNet library.
/// Registers common helpers and provides template compilation caching for performance.
/// </summary>
/// <remarks>
/// <para>
/// This renderer supports the following Handlebars helpers:
/// - Built-in: if, unless, each, with
/// - Comparison: eq, not
/// - Custom: formatDate, json, join
/// </para>
/// <para>
/// Templates are cached using SHA256 hash as the cache key. The maximum cache size is configurable.
/// </para>
/// </remarks>
public class HandlebarsTemplateRenderer : ITemplateRenderer
{
    private readonly ILogger<HandlebarsTemplateRenderer> _logger;
    private readonly IHandlebars _handlebarsContext;
    private readonly ConcurrentDictionary<string, HandlebarsTemplate<object, object>> _templateCache;
    private readonly HandlebarsOptions _options;
    private readonly int _maxCacheSize;

    /// <summary>
    /// Initializes a new instance of the <see cref="HandlebarsTemplateRenderer"/> class.
    /// </summary>
    /// <param name="logger">The logger instance.</param>
    /// <param name="options">The Handlebars configuration options.</param>
    public HandlebarsTemplateRenderer(
        ILogger<HandlebarsTemplateRenderer> logger,
        HandlebarsOptions options)
    {
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _options = options ?? throw new ArgumentNullException(nameof(options));
        // A zero or negative configured size falls back to 100, so the eviction check below always
        // runs with a positive bound.
        _maxCacheSize = options.CacheSize > 0 ? options.CacheSize : 100;
        _templateCache = new ConcurrentDictionary<string, HandlebarsTemplate<object, object>>();

        // Create Handlebars context with default configuration
        _handlebarsContext = Handlebars.Create();
        _handlebarsContext.Configuration.FormatterProviders.Add(new LowercaseBoolFormatter());

        // Register custom helpers
        RegisterCustomHelpers();

        _logger.LogDebug("HandlebarsTemplateRenderer initialized with cache size: {CacheSize}", _maxCacheSize);
    }

    /// <inheritdoc />
    public string Render(string template, IDictionary<string, object?> parameters)
    {
        // Whitespace-only templates are rejected along with null and empty ones.
        if (string.IsNullOrWhiteSpace(template))
        {
            throw new ArgumentException("Template content cannot be null or empty.", nameof(template));
        }

        var stopwatch = Stopwatch.StartNew();

        try
        {
            // Get or compile template
            var compiledTemplate = GetOrCompileTemplate(template);

            // A null parameter set renders as an empty context rather than failing.
            parameters ??= new Dictionary<string, object?>();
            _logger.LogDebug("Rendering Handlebars template with {Count} parameters: {Parameters}",
                parameters.Count, string.Join(", ", parameters.Select(kvp => $"{kvp.Key}={FormatValueForLogging(kvp.Value)}")));

            // Render template
            string output = compiledTemplate(parameters ?? new Dictionary<string, object?>());

            _logger.LogDebug("Handlebars template rendered successfully. Output preview: {Preview}",
                output.Length > 200 ? output.Substring(0, 200) + "..." : output);
            stopwatch.Stop();

            if (stopwatch.ElapsedMilliseconds > 100)
            {
                _logger.LogWarning("Slow Handlebars template render detected: {Duration}ms", stopwatch.ElapsedMilliseconds);
            }
            else
            {
                _logger.LogDebug("Handlebars template rendered in {Duration}ms", stopwatch.ElapsedMilliseconds);
            }

            return output;
        }
        catch (HandlebarsException ex)
        {
            stopwatch.Stop();
            _logger.LogError(ex, "Handlebars rendering failed after {Duration}ms", stopwatch.ElapsedMilliseconds);
            throw new TemplateRenderException("Failed to render Handlebars template: " + ex.Message, ex);
        }
        catch (Exception ex)
        {
            stopwatch.Stop();
            _logger.LogError(ex, "Template rendering failed after {Duration}ms", stopwatch.ElapsedMilliseconds);
            throw new TemplateRenderException("Failed to render template: " + ex.Message, ex);
        }
    }

    /// <summary>
    /// Validates Handlebars template syntax without rendering.
    /// </summary>
    /// <param name="template">The template string to validate.</param>
    /// <param name="templatePath">Optional template path for error reporting.</param>
    /// <returns>A validation result indicating whether the template is syntactically valid.</returns>
    public HandlebarsTemplateValidationResult ValidateSyntax(string template, string? templatePath = null)
    {
        if (string.IsNullOrWhiteSpace(template))
        {
            return new HandlebarsTemplateValidationResult
            {
                IsValid = false,
                Errors = new List<string> { "Template content is null or empty." }
            };
        }

        try
        {
            // Try to compile template - this validates syntax
            _handlebarsContext.Compile(template);

            _logger.LogDebug("Handlebars template syntax validation passed: {TemplatePath}",
                templatePath ?? "inline");

            return new HandlebarsTemplateValidationResult { IsValid = true };
        }
        catch (HandlebarsException ex)
        {
            var error = "Handlebars syntax error: " + ex.Message;
            _logger.LogWarning("Handlebars template syntax validation failed: {TemplatePath} - {Error}",
                templatePath ?? "inline", error);

            return new HandlebarsTemplateValidationResult
            {
                IsValid = false,
                Errors = new List<string> { error }
            };
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Template validation error: {TemplatePath}", templatePath ?? "inline");

            return new HandlebarsTemplateValidationResult
            {
                IsValid = false,
                Errors = new List<string> { "Validation error: " + ex.Message }
            };
        }
    }

    /// <summary>
    /// Gets a compiled template from cache or compiles and caches it.
    /// </summary>
    /// <param name="template">The template string to compile.</param>
    /// <returns>The compiled Handlebars template.</returns>
    private HandlebarsTemplate<object, object> GetOrCompileTemplate(string template)
    {
        // Compute cache key using SHA256 hash
        var cacheKey = ComputeHash(template);

        // On a miss two threads may compile the same template; TryAdd keeps the first and the
        // other result is still returned and used.
        if (_templateCache.TryGetValue(cacheKey, out var cachedTemplate))
        {
            _logger.LogDebug("Template cache hit for key: {CacheKey}", cacheKey[..8]);
            return cachedTemplate;
        }

        _logger.LogDebug("Compiling template with key: {CacheKey}", cacheKey[..8]);

        try
        {
            // Compile template
            var compiled = _handlebarsContext.Compile(template);

            // Cache management: evict an entry if cache is full
            if (_maxCacheSize > 0 && _templateCache.Count >= _maxCacheSize)
            {
                // ConcurrentDictionary has no insertion order, so the key removed is whichever one
                // enumeration yields first, not necessarily the oldest.
                var oldestKey = _templateCache.Keys.First();
                _templateCache.TryRemove(oldestKey, out _);
                _logger.LogDebug("Template cache full, evicted: {EvictedKey}", oldestKey[..8]);
            }

            _templateCache.TryAdd(cacheKey, compiled);

            return compiled;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to compile Handlebars template");
            throw;
        }
    }

    /// <summary>
    /// Computes SHA256 hash of the input string.
    /// </summary>
    /// <param name="input">The input string to hash.</param>
    /// <returns>Hexadecimal hash string.</returns>
    private static string ComputeHash(string input)
    {
        using var sha256 = SHA256.Create();
        var inputBytes = Encoding.UTF8.GetBytes(input);
        var hashBytes = sha256.ComputeHash(inputBytes);
        return Convert.ToHexString(hashBytes);
    }

    /// <summary>
    /// Registers custom Handlebars helpers for template rendering.
    /// </summary>
    private void RegisterCustomHelpers()
    {
        // Comparison helpers
        _handlebarsContext.RegisterHelper("eq", (context, arguments) =>
        {
            if (arguments.Length < 2)
            {
                return null;
            }

            // Returns a boolean, so block helpers such as if can use it as a condition; written out
            // it prints lowercase true or false. Fewer than two arguments write nothing.
            return Equals(arguments[0], arguments[1]);
        });

        _handlebarsContext.RegisterHelper("not", (context, arguments) =>
        {
            if (arguments.Length > 0)
            {
                object? value = arguments[0];
                bool result;

                // Truthiness: null, false, empty string and an enumerable with no elements count
                // as false; any other value counts as true.
                if (value == null)
                {
                    result = true;
                }
                else if (value is bool boolVal)
                {
                    result = !boolVal;
                }
                else if (value is string strVal)
                {
                    result = string.IsNullOrEmpty(strVal);
                }
                else if (value is System.Collections.IEnumerable enumerable)
                {
                    result = !enumerable.GetEnumerator().MoveNext();
                }
                else
                {
                    result = false;
                }

                return result;
            }

            return null;
        });

        _handlebarsContext.RegisterHelper("formatDate", (writer, context, arguments) =>
        {
            if (arguments.Length > 0)
            {
                var dateObj = arguments[0];
                if (dateObj is DateTime dt)
                {
                    // The format adds a literal Z without converting, so a local-kind DateTime is
                    // printed as if it were UTC.
                    writer.WriteSafeString(dt.ToString("yyyy-MM-ddTHH:mm:ss.fffZ"));
                    return;
                }
            }

            writer.WriteSafeString(string.Empty);
        });

        _handlebarsContext.RegisterHelper("json", (writer, context, arguments) =>
        {
            if (arguments.Length > 0)
            {
                // Serializes with System.Text.Json defaults and writes unescaped; no argument
                // writes the literal null.
                string json = System.Text.Json.JsonSerializer.Serialize(arguments[0]);
                writer.WriteSafeString(json);
                return;
            }

            writer.WriteSafeString("null");
        });

        _handlebarsContext.RegisterHelper("join", (writer, context, arguments) =>
        {
            if (arguments.Length >= 2 && arguments[0] is System.Collections.IEnumerable enumerable)
            {
                // A null separator falls back to ", "; null items become empty strings.
                var separator = (arguments[1]?.ToString()) ?? ", ";
                var strings = enumerable.Cast<object>().Select(o => o?.ToString() ?? string.Empty);
                writer.WriteSafeString(string.Join(separator, strings));
                return;
            }

            writer.WriteSafeString(string.Empty);
        });

        // The count is fixed and must be kept in step with the helpers registered above.
        _logger.LogDebug("Registered {Count} custom Handlebars helpers", 5);
    }

    /// <summary>
    /// Formats a value for logging purposes, shortening long strings and collections.
    /// </summary>
    private static string FormatValueForLogging(object? value)
    {
        return value switch
        {
            null => "null",
            bool b => b.ToString(),
            byte or sbyte or short or ushort or int or uint or long or ulong => value.ToString()!,
            float or double or decimal => value.ToString()!,
            string s => s.Length > 50 ? $"\"{s[..50]}...\"" : $"\"{s}\"",
            System.Collections.IEnumerable enumerable when value is not string => $"[{enumerable.OfType<object>().Count()} items]",
            _ => value.GetType().Name
        };
    }

    /// <summary>
    /// Writes boolean values as lowercase true and false.
    /// </summary>
    private sealed class LowercaseBoolFormatter : IFormatter, IFormatterProvider
    {
        public void Format<T>(T value, in EncodedTextWriter writer) => writer.Write((bool)(object)value! ? "true" : "false", false);

        public bool TryCreateFormatter(Type type, out IFormatter formatter)
        {
            formatter = this;
            return type == typeof(bool);
        }
    }
}

/// <summary>
/// Result of Handlebars template validation.
/// </summary>
public class HandlebarsTemplateValidationResult
{
    /// <summary>
    /// Gets or sets a value indicating whether the template is valid.
    /// </summary>
    public bool IsValid { get; init; }

    /// <summary>
    /// Gets or sets the list of validation errors.
    /// </summary>
    public List<string> Errors { get; init; } = new();

    /// <summary>
    /// Gets or sets the list of validation warnings.
    /// </summary>
    public List<string> Warnings { get; init; } = new();
}

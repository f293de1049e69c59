/*
 * Reads a planning-direction text fragment from disk, picking a zh-CN or en-US file from the
 * locale. It caches each file's trimmed text by full path and reuses an entry only while the
 * file's last-write time is unchanged, so an edited file is read again on the next call. A missing
 * file, or one that is empty after trimming, raises an exception.
 */
using System.Collections.Concurrent;
using System.Globalization;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.ClaudeHelper.Prompts.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Options;

namespace CalsaBex.ClaudeHelper.Prompts;

public sealed class PlanningDirectionFragmentReader
{
    /// <summary>
    /// {0} is the direction id and {1} the locale directory, relative to the root path; for example
    /// "prototype" with zh-CN gives hbs/planning-directions/prototype.zh-CN.hbs.
    /// </summary>
    public const string FragmentPathPattern = "hbs/planning-directions/{0}.{1}.hbs";

    private readonly string _rootPath;
    private readonly ConcurrentDictionary<string, CachedFragment> _cache = new(StringComparer.Ordinal);

    public PlanningDirectionFragmentReader(
        IHostEnvironment env,
        IOptions<PromptOptions> options)
    {
        _rootPath = FilePromptLoaderV2.ResolvePromptRootPath(env.ContentRootPath, options.Value.RootPath);
    }

    public string Read(string directionId, string? locale)
    {
        var localeDirectory = ProposalPlanningDirections.IsChineseLocale(locale) ? "zh-CN" : "en-US";
        var path = Path.Combine(
            _rootPath,
            string.Format(CultureInfo.InvariantCulture, FragmentPathPattern, directionId, localeDirectory));

        if (!File.Exists(path))
        {
            throw new FileNotFoundException(
                $"Planning direction fragment for direction '{directionId}' and locale '{localeDirectory}' was not found at '{path}'.",
                path);
        }

        var lastWriteUtc = File.GetLastWriteTimeUtc(path);
        // A hit needs both a cached entry and an equal timestamp; any change in write time falls
        // through, rereads the file and overwrites the entry.
        if (_cache.TryGetValue(path, out var cached) && cached.LastWriteUtc == lastWriteUtc)
        {
            return cached.Text;
        }

        // Trimming before the length check makes a whitespace-only file count as empty and keeps
        // trailing newlines out of the joined output; empty text is never cached.
        var text = File.ReadAllText(path, System.Text.Encoding.UTF8).TrimEnd();
        if (text.Length == 0)
        {
            throw new InvalidOperationException(
                $"Planning direction fragment for direction '{directionId}' and locale '{localeDirectory}' is empty at '{path}'.");
        }

        _cache[path] = new CachedFragment(lastWriteUtc, text);
        return text;
    }

    private sealed record CachedFragment(DateTime LastWriteUtc, string Text);
}

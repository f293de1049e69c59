using System.Collections.Concurrent;
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.ClaudeHelper.AI.BuiltInSkills;
using CalsaBex.DomainServices;
using CalsaBex.Models;
using Volo.Abp.DependencyInjection;

namespace CalsaBex.Application.Services;

/// <summary>
/// Makes a hero's saved Built-in Skills (inside its `ConfigurationJson`) available, so every Run it
/// starts follows its own toggles. The hero's `ConfigurationJson` is read directly by Id in a unit of
/// work. On any failure it returns no overrides, so the Run still starts with the global states.
/// </summary>
public sealed class HeroBuiltInSkillSettings : IHeroBuiltInSkillSettings
{
    private readonly IRootServiceProvider _rootServiceProvider;
    private readonly ILogger<HeroBuiltInSkillSettings> _logger;

    // Per-process cache of each hero's own states (Guid-keyed Id): filled on a miss of Get and by LoadAsync
    // (so the synchronous Get sees them across the request flow), cleared by Invalidate. An empty dictionary
    // is a valid ("no overrides") entry - the hero simply has no own states.
    private readonly ConcurrentDictionary<Guid, IReadOnlyDictionary<string, string>> _cache = new();

    public HeroBuiltInSkillSettings(
        IRootServiceProvider rootServiceProvider,
        ILogger<HeroBuiltInSkillSettings> logger)
    {
        _rootServiceProvider = rootServiceProvider;
        _logger = logger;
    }

    public IReadOnlyDictionary<string, string> Get(string? heroId)
    {
        if (string.IsNullOrWhiteSpace(heroId))
        {
            return NoOverrides;
        }

        if (!Guid.TryParse(heroId, out var key))
        {
            _logger.LogWarning(
                "Built-in skill states were not read for hero id '{HeroId}' because it is not a valid id. The hero's runs follow the global states.",
                heroId);
            return NoOverrides;
        }

        // An empty cached dictionary is a real hit and stops a fresh read of the database.
        if (_cache.TryGetValue(key, out var cached))
        {
            return cached;
        }

        // This blocks on async work because Get is synchronous. Calling LoadAsync first avoids
        // this path.
        var fromDb = ReadStates(key);
        return fromDb ?? NoOverrides;
    }

    /// <summary>
    /// Preloads the hero's own states into the cache, so the synchronous <see cref="Get"/> sees them
    /// without reading the database. Already cached or invalid ids are skipped.
    /// </summary>
    public async Task LoadAsync(string? heroId, CancellationToken cancellationToken = default)
    {
        // An invalid id gets no warning here. Get logs it when it is called with that id.
        if (string.IsNullOrWhiteSpace(heroId) || !Guid.TryParse(heroId, out var key) || _cache.ContainsKey(key))
        {
            return;
        }

        try
        {
            var states = await _rootServiceProvider.RunInUoWAsync<IHeroRepository, IReadOnlyDictionary<string, string>?>(
                async repository => ToStates(await repository.GetByIdDirectAsync(HeroId.From(key), cancellationToken)));
            // A read failure jumps to the catch, so nothing is cached and the next call tries
            // again.
            if (states != null)
            {
                _cache[key] = states;
            }
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogWarning(
                ex,
                "Built-in skill states could not be read for hero {HeroId}. The hero's runs follow the global states. Cause: {Cause}",
                heroId,
                ex.Message);
        }
    }

    public void Invalidate(string? heroId)
    {
        if (Guid.TryParse(heroId, out var key))
        {
            _cache.TryRemove(key, out _);
        }
    }

    private IReadOnlyDictionary<string, string>? ReadStates(Guid key)
    {
        try
        {
            // This runs without a cancellation token and catches every exception, so cancellation
            // is swallowed too and yields no overrides.
            var states = _rootServiceProvider.RunInUoWAsync<IHeroRepository, IReadOnlyDictionary<string, string>?>(
                    async repository =>
                        ToStates(await repository.GetByIdDirectAsync(HeroId.From(key))))
                .GetAwaiter()
                .GetResult();

            if (states != null)
            {
                _cache[key] = states;
            }

            return states;
        }
        catch (Exception ex)
        {
            _logger.LogWarning(
                ex,
                "Built-in skill states could not be read for hero {HeroId}. The hero's runs follow the global states. Cause: {Cause}",
                key,
                ex.Message);
            return null;
        }
    }

    private static IReadOnlyDictionary<string, string>? ToStates(Hero? hero)
    {
        // A missing hero or empty configuration caches an empty result, so that hero is not read
        // again until Invalidate.
        if (hero == null || string.IsNullOrWhiteSpace(hero.ConfigurationJson))
        {
            return NoOverrides;
        }

        // Web defaults match JSON property names case-insensitively and in camelCase. Invalid JSON
        // throws, so callers log it and cache nothing.
        var config = JsonSerializer.Deserialize<HeroConfigurationDto>(hero.ConfigurationJson, JsonOptions);
        if (config?.BuiltInSkills != null)
        {
            // The copy keeps later changes to the DTO out of the cache. Skill keys compare by
            // exact case.
            IReadOnlyDictionary<string, string> states =
                new Dictionary<string, string>(config.BuiltInSkills, StringComparer.Ordinal);
            return states;
        }

        return NoOverrides;
    }

    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);

    private static readonly IReadOnlyDictionary<string, string> NoOverrides =
        new Dictionary<string, string>(StringComparer.Ordinal);
}

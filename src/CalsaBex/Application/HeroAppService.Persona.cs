using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Application.Services;
using CalsaBex.DomainServices;
using CalsaBex.Models;
using Volo.Abp.Application.Services;

namespace CalsaBex.Application;

/// <summary>
/// Persona files of a hero: each trait prompt and the SOUL are written under the hero's persona
/// folder in the active save config; the inline texts stay on the hero as the fallback snapshot.
/// </summary>
public partial class HeroAppService : ApplicationService, IHeroAppService
{
    private const string HeroSoulFileName = "soul.md";

    private PersistedHeroPersonaSnapshot PersistPersonaSnapshots(
        HeroId heroId,
        HeroConfigurationDto configuration,
        string? soul)
    {
        var layout = SaveLayoutResolver.EnsureInitialized(ResolveConfiguration());
        var activeFilePaths = new List<string>();
        configuration.Traits = NormalizeTraitBindings(configuration.Traits);
        for (var index = 0; index < configuration.Traits.Count; index++)
        {
            var trait = configuration.Traits[index];
            if (string.IsNullOrWhiteSpace(trait.Prompt))
            {
                trait.PromptPath = null;
                continue;
            }

            var traitPath = ResolveHeroTraitPath(layout, heroId, index);
            WritePersonaFile(traitPath, trait.Prompt);
            trait.PromptPath = traitPath;
            activeFilePaths.Add(traitPath);
        }

        var normalizedSoul = NormalizeOptionalText(soul);
        string? soulPath = null;
        if (normalizedSoul is not null)
        {
            soulPath = EnsurePathInsideActiveSaveConfig(
                layout,
                Path.Combine(ResolveHeroPersonaDirectoryPath(layout, heroId), HeroSoulFileName));
            WritePersonaFile(soulPath, normalizedSoul);
            activeFilePaths.Add(soulPath);
        }

        return new PersistedHeroPersonaSnapshot(configuration, soulPath, normalizedSoul, activeFilePaths);
    }

    private static void WritePersonaFile(string path, string content)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, content);
    }

    /// <summary>
    /// Removes the persona files of the hero that the latest save no longer points at.
    /// </summary>
    private void CleanupObsoletePersonaFiles(HeroId heroId, IReadOnlyCollection<string> activeFilePaths)
    {
        var layout = SaveLayoutResolver.EnsureInitialized(ResolveConfiguration());
        var directoryPath = ResolveHeroPersonaDirectoryPath(layout, heroId);
        if (!Directory.Exists(directoryPath))
        {
            return;
        }

        var active = activeFilePaths.ToHashSet(StringComparer.Ordinal);
        foreach (var filePath in Directory.GetFiles(directoryPath).Where(filePath => !active.Contains(Path.GetFullPath(filePath))))
        {
            File.Delete(filePath);
        }
    }

    private void DeleteHeroPersonaFiles(HeroId heroId)
    {
        var layout = SaveLayoutResolver.EnsureInitialized(ResolveConfiguration());
        var directoryPath = ResolveHeroPersonaDirectoryPath(layout, heroId);
        if (Directory.Exists(directoryPath))
        {
            Directory.Delete(directoryPath, recursive: true);
        }

        var heroDirectoryPath = Path.GetDirectoryName(directoryPath)!;
        if (Directory.Exists(heroDirectoryPath) && !Directory.EnumerateFileSystemEntries(heroDirectoryPath).Any())
        {
            Directory.Delete(heroDirectoryPath);
        }
    }

    /// <summary>
    /// Trait prompts are read back from their persona files when those exist inside the save
    /// config; otherwise the inline prompt is kept.
    /// </summary>
    private void HydrateTraitPromptsFromFiles(HeroConfigurationDto configuration)
    {
        foreach (var trait in configuration.Traits)
        {
            var prompt = ReadPersonaText(trait.PromptPath);
            if (prompt is not null)
            {
                trait.Prompt = prompt;
            }
        }
    }

    private string? ResolveSoulText(Hero hero) => ReadPersonaText(hero.SoulPath) ?? NormalizeOptionalText(hero.Soul);

    private void HydratePersonaForResponse(Hero hero, HeroDto dto)
    {
        HydrateTraitPromptsFromFiles(dto.Configuration);
        dto.Soul = ResolveSoulText(hero)!;
        dto.SoulPath = hero.SoulPath!;
    }

    /// <summary>
    /// Null when the path is blank, leaves the save config or names no file.
    /// </summary>
    private string? ReadPersonaText(string? path)
    {
        var normalizedPath = NormalizeOptionalText(path);
        if (normalizedPath is null)
        {
            return null;
        }

        var layout = SaveLayoutResolver.EnsureInitialized(ResolveConfiguration());
        string fullPath;
        try
        {
            fullPath = EnsurePathInsideActiveSaveConfig(layout, normalizedPath);
        }
        catch (InvalidOperationException)
        {
            return null;
        }

        return File.Exists(fullPath) ? File.ReadAllText(fullPath) : null;
    }
}

/*
 * Answers whether built-in skills are enabled, and changes that setting, by combining the catalog
 * of built-in skills with the flags stored per slug. Each query loads the stored entries again. A
 * slug with no entry counts as enabled, so only an explicit false hides a skill. Caller slugs are
 * trimmed and matched against the catalog without regard to case, and the catalog's own spelling
 * is what gets stored and reported. An unknown slug or a failed save is reported through the
 * result DTO, and cancellation still propagates.
 */
using System;
using Volo.Abp;
using Volo.Abp.DependencyInjection;
using Microsoft.Extensions.Logging;
using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Application.Services;

public sealed class BuiltInSkillAvailabilityService : IBuiltInSkillAvailabilityService, ITransientDependency
{
    // User-facing messages carried on the result DTO.
    private const string UnknownSlugUserMessage = "This skill is not a built-in skill, so its availability cannot be changed.";
    private const string SaveFailedUserMessage = "The skill availability could not be saved. Try again.";

    private IBuiltInSkillCatalog _builtInSkillCatalog;
    private IBuiltInSkillAvailabilityStore _builtInSkillAvailabilityStore;
    private ILogger<BuiltInSkillAvailabilityService> _logger;

    public BuiltInSkillAvailabilityService(IBuiltInSkillCatalog builtInSkillCatalog, IBuiltInSkillAvailabilityStore builtInSkillAvailabilityStore, ILogger<BuiltInSkillAvailabilityService> logger)
    {
        _builtInSkillCatalog = builtInSkillCatalog;
        _builtInSkillAvailabilityStore = builtInSkillAvailabilityStore;
        _logger = logger;
    }

    public async Task<IReadOnlyList<BuiltInSkillCatalogItem>> GetEnabledSkillsAsync(CancellationToken cancellationToken = default)
    {
        IReadOnlyDictionary<string, bool> entries = await _builtInSkillAvailabilityStore.LoadEntriesAsync(cancellationToken);
        // Keeps catalog order. Stored entries for slugs that are not in the catalog have no effect
        // here.
        return _builtInSkillCatalog.GetSkills()
            .Where(skill => IsEnabled(entries, skill.Slug))
            .ToList();
    }

    public async Task<bool> IsEnabledAsync(string slug, CancellationToken cancellationToken = default)
    {
        // Unknown, null or blank slugs read as disabled without touching the store.
        BuiltInSkillCatalogItem? skill = FindSkill(slug);
        if (skill is null)
        {
            return false;
        }

        IReadOnlyDictionary<string, bool> entries = await _builtInSkillAvailabilityStore.LoadEntriesAsync(cancellationToken);
        return IsEnabled(entries, skill.Slug);
    }

    public async Task<SetBuiltInSkillAvailabilityResultDto> SetAvailabilityAsync(string slug, bool enabled, CancellationToken cancellationToken = default)
    {
        BuiltInSkillCatalogItem? skill = FindSkill(slug);
        if (skill is null)
        {
            // No catalog slug exists, so the trimmed caller input is echoed back, with null turned
            // into an empty string.
            return CreateResult(
                slug?.Trim() ?? string.Empty,
                enabled,
                succeeded: false,
                userMessage: UnknownSlugUserMessage,
                diagnosticMessage: $"No built-in skill with slug '{slug?.Trim()}' is in the catalog.");
        }

        IReadOnlyDictionary<string, bool> entries = await _builtInSkillAvailabilityStore.LoadEntriesAsync(cancellationToken);
        // Read before the write so that a failed save can report the value still in effect.
        bool previousEnabled = IsEnabled(entries, skill.Slug);

        try
        {
            await _builtInSkillAvailabilityStore.SetEntryAsync(skill.Slug, enabled, cancellationToken);
            // Also succeeds when the stored value already matched, because the store skips the
            // write in that case.
            return CreateResult(skill.Slug, enabled, succeeded: true);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogWarning(ex, "Failed to save the availability of built-in skill '{Slug}'.", skill.Slug);
            // Enabled carries the previous value, so the caller sees the state that is unchanged,
            // not the one it asked for.
            return CreateResult(
                skill.Slug,
                previousEnabled,
                succeeded: false,
                userMessage: SaveFailedUserMessage,
                diagnosticMessage: ex.Message);
        }
    }

    private BuiltInSkillCatalogItem? FindSkill(string? slug)
    {
        string? normalizedSlug = slug?.Trim();
        // Example: " My-Skill " trims to "My-Skill" and matches a catalog slug "my-skill".
        return string.IsNullOrEmpty(normalizedSlug)
            ? null
            : _builtInSkillCatalog.GetSkills()
                .FirstOrDefault(skill => string.Equals(skill.Slug, normalizedSlug, StringComparison.OrdinalIgnoreCase));
    }

    private static bool IsEnabled(IReadOnlyDictionary<string, bool> entries, string slug)
    {
        // A built-in skill without a stored entry is enabled by default.
        return !entries.TryGetValue(slug, out bool enabled) || enabled;
    }

    private static SetBuiltInSkillAvailabilityResultDto CreateResult(string slug, bool enabled, bool succeeded, string? userMessage = null, string? diagnosticMessage = null)
    {
        return new SetBuiltInSkillAvailabilityResultDto
        {
            Slug = slug,
            Enabled = enabled,
            Succeeded = succeeded,
            UserMessage = userMessage,
            DiagnosticMessage = diagnosticMessage,
        };
    }
}

using CalsaBex.Application.Contracts.Configuration;
using CalsaBex.Orleans;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Orleans;
using Volo.Abp.DependencyInjection;

namespace CalsaBex.Application;

/// <summary>
/// Seeds the default secondary profession catalogue from the configured hero settings: each
/// primary profession whose bucket is still empty gets its configured secondary professions, so
/// entries edited later are left as they are.
/// </summary>
public sealed class SecondaryProfessionCatalogStartupInitializer : ISingletonDependency
{
    internal const string DefaultCatalogUserId = "default";

    private readonly IGrainFactory _grainFactory;
    private readonly IOptions<HeroSystemSettingsConfiguration> _heroSettings;
    private readonly ILogger<SecondaryProfessionCatalogStartupInitializer> _logger;

    public SecondaryProfessionCatalogStartupInitializer(
        IGrainFactory grainFactory,
        IOptions<HeroSystemSettingsConfiguration> heroSettings,
        ILogger<SecondaryProfessionCatalogStartupInitializer> logger)
    {
        _grainFactory = grainFactory;
        _heroSettings = heroSettings;
        _logger = logger;
    }

    public async Task InitializeAsync(CancellationToken cancellationToken = default)
    {
        // The default catalogue lives in the single grain keyed "default".
        var grain = _grainFactory.GetGrain<ISecondaryProfessionCatalogGrain>(DefaultCatalogUserId);
        var catalog = await grain.GetCatalogAsync();
        // Items without an Id or a primary profession id are dropped. Grouping uses the trimmed
        // primary id without regard to case, so "Mage" and " mage" form one group keyed by the
        // first spelling met.
        var configuredByPrimary = _heroSettings.Value.SecondaryProfessions
            .Where(item => !string.IsNullOrWhiteSpace(item.Id) && !string.IsNullOrWhiteSpace(item.PrimaryProfessionId))
            .GroupBy(item => item.PrimaryProfessionId!.Trim(), StringComparer.OrdinalIgnoreCase);
        foreach (var group in configuredByPrimary)
        {
            // Cancellation is checked between groups only, so a replacement already sent runs to
            // completion.
            cancellationToken.ThrowIfCancellationRequested();
            // A bucket that already holds any entry is left alone. Rerunning at startup therefore
            // never overwrites edited entries and only fills empty or absent buckets.
            if (catalog.EntriesByPrimaryProfessionId.TryGetValue(group.Key, out var existing) && existing.Count > 0)
            {
                continue;
            }

            // DefaultParameters is copied into a dictionary that ignores case, so two keys
            // differing only in case make the copy throw.
            var entries = group.Select(item => new SecondaryProfessionCatalogEntryState
            {
                Id = item.Id.Trim(),
                PrimaryProfessionId = group.Key,
                Family = item.Family,
                Name = item.Name,
                Summary = item.Summary,
                SourceLabel = item.SourceLabel,
                SortOrder = item.SortOrder,
                DefaultParameters = new Dictionary<string, string>(item.DefaultParameters, StringComparer.OrdinalIgnoreCase),
                FieldConstraints = item.FieldConstraints.Select(constraint => new SecondaryProfessionFieldConstraintState
                {
                    Key = constraint.Key,
                    IsRequired = constraint.IsRequired,
                    IsReadOnly = constraint.IsReadOnly,
                    Description = constraint.Description
                }).ToList(),
                Icon = item.Icon,
                SupportsImage = item.SupportsImage
            }).ToList();
            // The catalogue returned by the grain replaces the local copy for the next groups.
            catalog = await grain.ReplaceEntriesAsync(group.Key, entries);
            _logger.LogInformation(
                "Seeded {Count} secondary professions for primary profession {PrimaryProfessionId}",
                entries.Count,
                group.Key);
        }
    }
}

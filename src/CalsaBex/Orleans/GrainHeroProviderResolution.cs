/*
 * Looks up the AI provider and runtime configuration for a hero id and returns them paired, or
 * null. The extension method skips the lookup for a blank id or when no resolver is registered.
 * Otherwise it runs the lookup inside a unit of work with the trimmed id.
 */
using Microsoft.Extensions.DependencyInjection;
using CalsaBex.ClaudeHelper.AI;
using CalsaBex.ClaudeHelper.AI.Configuration;
using Volo.Abp.Domain.Services;

namespace CalsaBex.Orleans;

internal sealed record GrainHeroProviderResolution(
    IAIProvider Provider,
    ProviderConfiguration Configuration);

[AutoConstructor]
internal partial class GrainHeroProviderDbService : DomainService
{
    private readonly IHeroProviderResolver _heroProviderResolver;

    internal async Task<GrainHeroProviderResolution?> ResolveAsync(
        string heroId,
        CancellationToken cancellationToken = default)
    {
        var runtimeConfiguration = await _heroProviderResolver.GetRuntimeConfigurationAsync(
            heroId,
            cancellationToken);
        // Configuration is fetched before the provider. A null provider discards it, so callers
        // get either both or null.
        var provider = await _heroProviderResolver.GetProviderAsync(heroId, cancellationToken);
        return provider is null
            ? null
            : new GrainHeroProviderResolution(provider, runtimeConfiguration);
    }
}

internal static class GrainHeroProviderResolutionExtensions
{
    internal static Task<GrainHeroProviderResolution?> ResolveHeroProviderAsync(
        this IServiceProvider serviceProvider,
        string heroId,
        CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(heroId) ||
            serviceProvider.GetService<IHeroProviderResolver>() is null)
        {
            return Task.FromResult<GrainHeroProviderResolution?>(null);
        }

        return serviceProvider.RunInUoWAsync(
            async (GrainHeroProviderDbService dbService) =>
                await dbService.ResolveAsync(heroId.Trim(), cancellationToken));
    }
}

using System.Text.Json;
using Microsoft.Extensions.Options;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.ClaudeHelper.AI;
using CalsaBex.ClaudeHelper.AI.Configuration;
using CalsaBex.DomainServices;
using CalsaBex.Models;

namespace CalsaBex.Application.Services;

/// <summary>
/// Resolves the provider a hero runs on: the configured provider entry of the hero's executor
/// type, with the hero's model and its "provider.*" override settings applied on a copy.
/// </summary>
public sealed class HeroProviderResolver : IHeroProviderResolver
{
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);

    private readonly IHeroRepository _heroRepository;
    private readonly IAIProviderFactory _providerFactory;
    private readonly IOptions<AIProviderOptions> _providerOptions;

    public HeroProviderResolver(
        IHeroRepository heroRepository,
        IAIProviderFactory providerFactory,
        IOptions<AIProviderOptions> providerOptions)
    {
        _heroRepository = heroRepository;
        _providerFactory = providerFactory;
        _providerOptions = providerOptions;
    }

    /// <summary>
    /// Null when the hero does not exist or the factory has no provider for the configuration.
    /// </summary>
    public async Task<IAIProvider> GetProviderAsync(string heroId, CancellationToken cancellationToken = default)
    {
        var hero = await FindHeroAsync(heroId, cancellationToken);
        if (hero is null)
        {
            return null!;
        }

        return await _providerFactory.GetProviderAsync(
            hero.ExecutorType,
            BuildRuntimeConfiguration(hero),
            cancellationToken);
    }

    public async Task<ProviderConfiguration?> GetRuntimeConfigurationAsync(
        string heroId,
        CancellationToken cancellationToken = default)
    {
        var hero = await FindHeroAsync(heroId, cancellationToken);
        return hero is null ? null : BuildRuntimeConfiguration(hero);
    }

    private async Task<Hero?> FindHeroAsync(string heroId, CancellationToken cancellationToken)
    {
        if (!Guid.TryParse(heroId?.Trim(), out var heroGuid))
        {
            return null;
        }

        return await _heroRepository.GetByIdDirectAsync(HeroId.From(heroGuid), cancellationToken);
    }

    /// <summary>
    /// Model order, the first non-blank wins: the "provider.model" override, the hero's model,
    /// the "model" parameter of the hero's model equipment, then the configured provider's model.
    /// Invalid override settings throw HeroProviderConfigurationException.
    /// </summary>
    private ProviderConfiguration BuildRuntimeConfiguration(Hero hero)
    {
        var baseConfiguration = _providerOptions.Value.Providers.TryGetValue(hero.ExecutorType, out var configured)
            ? HeroProviderConfigurationMapper.Clone(configured)
            : new ProviderConfiguration();
        baseConfiguration.Type = hero.ExecutorType;

        var heroConfiguration = DeserializeConfiguration(hero.ConfigurationJson);
        string? equipmentModel = null;
        if (heroConfiguration?.Model?.Parameters?.TryGetValue("model", out var modelParameter) == true)
        {
            equipmentModel = modelParameter;
        }

        var heroModel = !string.IsNullOrWhiteSpace(hero.Model) ? hero.Model : equipmentModel;
        if (!string.IsNullOrWhiteSpace(heroModel))
        {
            baseConfiguration.Model = heroModel.Trim();
        }

        var overrides = HeroProviderConfigurationMapper.Parse(
            hero.ExecutorType,
            heroConfiguration?.AdditionalSettings);
        return HeroProviderConfigurationMapper.Merge(baseConfiguration, overrides);
    }

    private static HeroConfigurationDto? DeserializeConfiguration(string? configurationJson)
    {
        if (string.IsNullOrWhiteSpace(configurationJson))
        {
            return null;
        }

        try
        {
            return JsonSerializer.Deserialize<HeroConfigurationDto>(configurationJson, JsonOptions);
        }
        catch (JsonException)
        {
            // A malformed stored configuration runs on the configured provider entry alone.
            return null;
        }
    }
}

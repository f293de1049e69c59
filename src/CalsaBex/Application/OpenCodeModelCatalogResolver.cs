using Microsoft.Extensions.Options;
using Orleans;
using CalsaBex.ClaudeHelper.AI.Configuration;
using CalsaBex.ClaudeHelper.AI.Providers;
using CalsaBex.Orleans;

namespace CalsaBex.Application;

/// <summary>
/// Resolves a model selector against the cached OpenCode catalog: a qualified "provider/model" id
/// matches exactly; a bare model id matches under the configured default provider first, then
/// under any provider. A blank selector falls back to the configured model. No match gives null.
/// </summary>
public sealed class OpenCodeModelCatalogResolver : IOpenCodeModelCatalogResolver
{
    private readonly IGrainFactory _grainFactory;
    private readonly IOptions<OpenCodeSettings> _settings;

    public OpenCodeModelCatalogResolver(IGrainFactory grainFactory, IOptions<OpenCodeSettings> settings)
    {
        _grainFactory = grainFactory;
        _settings = settings;
    }

    public async Task<OpenCodeResolvedModel> ResolveAsync(string? rawModel, CancellationToken cancellationToken = default)
    {
        var settings = _settings.Value;
        var selector = string.IsNullOrWhiteSpace(rawModel) ? settings.Model?.Trim() : rawModel.Trim();
        if (string.IsNullOrEmpty(selector))
        {
            return null!;
        }

        var catalog = await _grainFactory.GetSystemConfigurationGrain().GetOpenCodeModelCatalogAsync();
        var match = selector.Contains('/')
            ? catalog.Entries.FirstOrDefault(entry => string.Equals(entry.QualifiedModelId, selector, StringComparison.OrdinalIgnoreCase))
            : catalog.Entries.FirstOrDefault(entry =>
                  string.Equals(entry.ModelId, selector, StringComparison.OrdinalIgnoreCase)
                  && string.Equals(entry.ProviderId, settings.DefaultModelProvider, StringComparison.OrdinalIgnoreCase))
              ?? catalog.Entries.FirstOrDefault(entry => string.Equals(entry.ModelId, selector, StringComparison.OrdinalIgnoreCase));
        return match is null
            ? null!
            : new OpenCodeResolvedModel
            {
                QualifiedModelId = match.QualifiedModelId,
                ProviderId = match.ProviderId,
                ModelId = match.ModelId
            };
    }
}

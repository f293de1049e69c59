using CalsaBex.Application.Contracts.Dto;
using Volo.Abp.Application.Services;
using Volo.Abp.DependencyInjection;

namespace CalsaBex.Application.Services;

public class StandardPhraseConfigurationAppService : ApplicationService, IStandardPhraseConfigurationAppService, ITransientDependency
{
    private readonly IStandardPhraseConfigurationStore _store;

    public StandardPhraseConfigurationAppService(IStandardPhraseConfigurationStore store)
    {
        _store = store;
    }

    /// <summary>
    /// Loading and saving are handed straight to the store, so normalization and the
    /// StandardPhraseValidationException come from the store.
    /// </summary>
    public virtual Task<StandardPhraseConfigurationDto> GetAsync(CancellationToken cancellationToken = default)
    {
        return _store.LoadAsync(cancellationToken);
    }

    public virtual Task<StandardPhraseConfigurationDto> UpdateAsync(
        StandardPhraseConfigurationDto input,
        CancellationToken cancellationToken = default)
    {
        return _store.SaveAsync(input, cancellationToken);
    }
}

/*
 * Exposes Git settings as an application service. Reads go straight to the configuration store.
 * Updates are null-checked and then handed to the monitoring policy together with the store's save
 * and a selector for the saved auto-refresh flag and repository limit.
 */
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Dto;
using Volo.Abp.Application.Services;

namespace CalsaBex.Application.Services;

public class GitConfigAppService : ApplicationService, IGitConfigAppService
{
    private readonly IGitConfigStore _gitConfigStore;
    private readonly IProjectGitMonitoringPolicy _projectGitMonitoringPolicy;

    public GitConfigAppService(
        IGitConfigStore gitConfigStore,
        IProjectGitMonitoringPolicy projectGitMonitoringPolicy)
    {
        _gitConfigStore = gitConfigStore;
        _projectGitMonitoringPolicy = projectGitMonitoringPolicy;
    }

    public virtual Task<GitConfigDocumentDto> GetAsync(CancellationToken cancellationToken = default)
        => _gitConfigStore.LoadAsync(cancellationToken);

    public virtual Task<GitConfigDocumentDto> UpdateAsync(
        GitConfigUpdateRequestDto input,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(input);

        // The save is passed as a delegate, so it runs only when the policy invokes it. The tuple
        // selector lets the policy read the resulting monitoring values from the saved document.
        return _projectGitMonitoringPolicy.ExecuteSerializedUpdateAsync(
            () => _gitConfigStore.SaveAsync(input, cancellationToken),
            document => (document.Monitoring.AutoRefreshEnabled, document.Monitoring.MaxMonitoredRepositories),
            cancellationToken);
    }
}

using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Orleans.Runtime;
using CalsaBex.Models;
using Volo.Abp.DependencyInjection;

namespace CalsaBex.Orleans;

/// <summary>
/// Warms the git snapshot of every project at silo startup, so the first git view of a project is
/// served from the grain cache. Runs only while automatic git work is admitted; the refreshes run
/// in the background and a failure is logged without stopping startup.
/// </summary>
internal sealed class ProjectGitWarmupStartupTask : IStartupTask
{
    internal const string WarmupReason = "startup-warmup";

    private readonly IRootServiceProvider _rootServiceProvider;
    private readonly global::Orleans.IGrainFactory _grainFactory;
    private readonly ProjectGitMonitoringSettings _monitoringSettings;
    private readonly ILogger<ProjectGitWarmupStartupTask> _logger;

    public ProjectGitWarmupStartupTask(
        IRootServiceProvider rootServiceProvider,
        global::Orleans.IGrainFactory grainFactory,
        ProjectGitMonitoringSettings monitoringSettings,
        ILogger<ProjectGitWarmupStartupTask> logger)
    {
        _rootServiceProvider = rootServiceProvider;
        _grainFactory = grainFactory;
        _monitoringSettings = monitoringSettings;
        _logger = logger;
    }

    public Task Execute(CancellationToken cancellationToken)
    {
        _logger.LogInformation("Running Orleans startup task for project git warmup");
        // Not awaited, so the silo start does not wait for git.
        _ = RunAsync(cancellationToken);
        return Task.CompletedTask;
    }

    internal async Task RunAsync(CancellationToken cancellationToken)
    {
        try
        {
            await _monitoringSettings.EnsureInitializedAsync(cancellationToken);
            if (!_monitoringSettings.TryAdmitAutomaticWork(out _))
            {
                _logger.LogInformation("Project git warmup skipped because automatic git refresh is disabled.");
                return;
            }

            var projectIds = await _rootServiceProvider.RunInUoWAsync(
                async (SiloGrainWarmupStartupTaskDbService dbService) => await dbService.GetProjectIdsAsync());
            var warmedCount = 0;
            foreach (var projectId in projectIds)
            {
                cancellationToken.ThrowIfCancellationRequested();
                try
                {
                    await _grainFactory.GetProjectGitGrain(projectId)
                        .WarmRefreshAsync(allRepositories: true, reason: WarmupReason);
                    warmedCount++;
                }
                catch (Exception exception) when (exception is not OperationCanceledException)
                {
                    _logger.LogWarning(exception, "Project git warmup failed for project {ProjectId}", projectId.Value);
                }
            }

            _logger.LogInformation(
                "Project git warmup finished for {WarmedCount} of {ProjectCount} projects",
                warmedCount,
                projectIds.Count);
        }
        catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
        {
            _logger.LogInformation("Project git warmup stopped because the silo start was cancelled.");
        }
        catch (Exception exception)
        {
            _logger.LogWarning(exception, "Project git warmup stopped after an unexpected error.");
        }
    }
}

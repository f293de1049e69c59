using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using CalsaBex.Application.Services;

namespace CalsaBex.Application;

/// <summary>
/// Creates the bootstrap system-managed vaults when the host starts, so their folders and registry
/// entries exist before the first request. A failure is logged and does not stop startup; the
/// vaults are ensured again when they are first used.
/// </summary>
public class SystemManagedVaultStartupActivator : IHostedService
{
    private readonly ISystemManagedVaultService _systemManagedVaultService;
    private readonly ILogger<SystemManagedVaultStartupActivator> _logger;

    public SystemManagedVaultStartupActivator(
        ISystemManagedVaultService systemManagedVaultService,
        ILogger<SystemManagedVaultStartupActivator> logger)
    {
        _systemManagedVaultService = systemManagedVaultService;
        _logger = logger;
    }

    public async Task StartAsync(CancellationToken cancellationToken)
    {
        try
        {
            var vaults = await _systemManagedVaultService.EnsureBootstrapSystemManagedVaultsAsync(cancellationToken);
            _logger.LogInformation(
                "Ensured {VaultCount} system-managed vaults during application startup.",
                vaults.Count);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogError(ex, "Failed to ensure the system-managed vaults during application startup.");
        }
    }

    public Task StopAsync(CancellationToken cancellationToken)
    {
        return Task.CompletedTask;
    }
}

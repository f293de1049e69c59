/*
 * Runs as a hosted service that, when the host starts, loads the primary profession preset
 * snapshot once and logs how many items it holds and which file they came from. Any exception from
 * the provider leaves StartAsync and so fails host startup, not a later request. Stopping does
 * nothing.
 */
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using CalsaBex.Application.Services;

namespace CalsaBex.Application;

/// <summary>
/// 在宿主启动阶段校验主职业预设引导文件，避免首个业务请求隐式承担坏资源失败成本。
/// </summary>
public class HeroPrimaryProfessionPresetStartupActivator : IHostedService
{
    private readonly IHeroPrimaryProfessionPresetProvider _presetProvider;
    private readonly ILogger<HeroPrimaryProfessionPresetStartupActivator> _logger;

    public HeroPrimaryProfessionPresetStartupActivator(
        IHeroPrimaryProfessionPresetProvider presetProvider,
        ILogger<HeroPrimaryProfessionPresetStartupActivator> logger)
    {
        _presetProvider = presetProvider;
        _logger = logger;
    }

    public async Task StartAsync(CancellationToken cancellationToken)
    {
        var snapshot = await _presetProvider.GetSnapshotAsync(cancellationToken);
        _logger.LogInformation(
            "Validated {PrimaryProfessionCount} main profession presets from '{PresetFilePath}' during application startup.",
            snapshot.Items.Count,
            snapshot.FilePath);
    }

    public Task StopAsync(CancellationToken cancellationToken)
    {
        return Task.CompletedTask;
    }
}

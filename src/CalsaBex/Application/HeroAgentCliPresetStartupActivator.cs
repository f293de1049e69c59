/*
 * A hosted service that loads the preset snapshot from the injected provider when the host starts,
 * then logs the item count and the file path. Any exception from loading propagates out of
 * StartAsync.
 */
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using CalsaBex.Application.Services;
using System.Threading;
using System.Threading.Tasks;

namespace CalsaBex.Application;

/// <summary>
/// 应用启动时触发 AgentCLI 预设快照加载,让解析错误尽早暴露为 Fail-fast,
/// 而不是延迟到首个查询/创建/更新请求。
/// </summary>
[AutoConstructor]
public partial class HeroAgentCliPresetStartupActivator : IHostedService
{
    private readonly IHeroAgentCliPresetProvider _presetProvider;
    private readonly ILogger<HeroAgentCliPresetStartupActivator> _logger;

    public async Task StartAsync(CancellationToken cancellationToken)
    {
        // The load is awaited here, so startup cannot finish until the snapshot has loaded.
        var snapshot = await _presetProvider.GetSnapshotAsync(cancellationToken);
        _logger.LogInformation(
            "Validated {AgentCliCount} AgentCLI presets from '{PresetFilePath}' during application startup.",
            snapshot.Items.Count,
            snapshot.FilePath);
    }

    /// <summary>
    /// Nothing is held that needs releasing, so stopping completes at once.
    /// </summary>
    public Task StopAsync(CancellationToken cancellationToken)
    {
        return Task.CompletedTask;
    }
}

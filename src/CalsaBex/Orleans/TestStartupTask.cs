using Microsoft.Extensions.Logging;
using Orleans;
using Orleans.Runtime;
namespace CalsaBex.Orleans;
/// <summary>
/// Lightweight Orleans startup task.
/// This task intentionally avoids inspecting or initializing unrelated grain types.
/// </summary>
[AutoConstructor]
public partial class TestStartupTask : IStartupTask
{
    /// <summary>
    /// The constructor comes from AutoConstructor; Execute is empty, so this task does no work at
    /// startup.
    /// </summary>
    private readonly IGrainFactory _grainFactory;
    private readonly ILogger<TestStartupTask> _logger;

    /// <inheritdoc />
    public async Task Execute(CancellationToken cancellationToken)
    {
    }
}

using CalsaBex.Orleans;
using Orleans;

namespace CalsaBex.Application.Services;

/// <summary>
/// Hands token-monitor history samples to the token monitor history grain, which writes them.
/// </summary>
public sealed class GrainTokenMonitorHistorySink : ITokenMonitorHistorySink
{
    private readonly IGrainFactory _grainFactory;

    public GrainTokenMonitorHistorySink(IGrainFactory grainFactory)
    {
        _grainFactory = grainFactory;
    }

    public Task RecordAsync(TokenMonitorHistorySampleRecord sample, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(sample);
        cancellationToken.ThrowIfCancellationRequested();
        return _grainFactory.GetTokenMonitorHistoryGrain().RecordAsync(sample);
    }
}

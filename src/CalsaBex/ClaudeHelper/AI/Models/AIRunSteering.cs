namespace CalsaBex.ClaudeHelper.AI.Models;

/// <summary>
/// Per-run in-flight steering handle. SteerAsync forwards a mid-task note into the running agent
/// through the attached sink. While no sink is attached, SteerAsync returns
/// AISteerResult.NotSteerable.
/// </summary>
public sealed class AIRunSteering
{
    private readonly object _gate = new();
    private Func<string, string, CancellationToken, Task<AISteerResult>>? _sink;

    public Task<AISteerResult> SteerAsync(string steerId, string text, CancellationToken cancellationToken = default)
    {
        // Both arguments are validated before the sink is checked, so blank input throws even when
        // the run is not steerable.
        ArgumentException.ThrowIfNullOrWhiteSpace(steerId);
        ArgumentException.ThrowIfNullOrWhiteSpace(text);

        Func<string, string, CancellationToken, Task<AISteerResult>>? sink;
        // Read the sink under the lock but invoke it outside, so a slow sink never blocks Attach
        // or Detach. A Detach racing this call may still let one note reach the sink just read.
        lock (_gate)
        {
            sink = _sink;
        }

        return sink is not null
            ? sink(steerId, text, cancellationToken)
            : Task.FromResult(AISteerResult.NotSteerable);
    }

    internal void Attach(Func<string, string, CancellationToken, Task<AISteerResult>> sink)
    {
        ArgumentNullException.ThrowIfNull(sink);
        // A later Attach replaces the earlier sink; only one is live.
        lock (_gate)
        {
            _sink = sink;
        }
    }

    internal void Detach()
    {
        lock (_gate)
        {
            _sink = null;
        }
    }
}

namespace TallaTia.Libs.Providers.ClaudeCode;

public enum ClaudeSteerResult
{
    Delivered,
    NotRunning,
    Failed,
}

public enum ClaudeSteerOutcome
{
    /// <summary>Claude finished a turn on the steering message.</summary>
    Accepted,

    /// <summary>The run ended before Claude took the message up.</summary>
    Cancelled,
}

public sealed class ClaudeSteerOutcomeEventArgs(string steerId, ClaudeSteerOutcome outcome) : EventArgs
{
    public string SteerId { get; } = steerId;

    public ClaudeSteerOutcome Outcome { get; } = outcome;
}

/// <summary>
/// Handle through which a caller adds user messages to a running Claude Code run. The provider
/// attaches a writer while the run is going; a steer sent when none is attached is not
/// delivered.
/// </summary>
public sealed class ClaudeRunSteering
{
    private readonly SteeringWriterSlot _slot = new();

    public event EventHandler<ClaudeSteerOutcomeEventArgs>? OutcomeObserved;

    public async Task<ClaudeSteerResult> SteerAsync(string steerId, string text, CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(steerId);
        try
        {
            return await _slot.WriteAsync(steerId, text, cancellationToken).ConfigureAwait(false) == true
                ? ClaudeSteerResult.Delivered
                : ClaudeSteerResult.NotRunning;
        }
        catch (IOException)
        {
            return ClaudeSteerResult.Failed;
        }
    }

    internal void Attach(Func<string, string, CancellationToken, Task<bool>> writer) => _slot.Attach(writer);

    internal void Detach() => _slot.Detach();

    internal void Report(string steerId, ClaudeSteerOutcome outcome)
        => OutcomeObserved?.Invoke(this, new ClaudeSteerOutcomeEventArgs(steerId, outcome));
}

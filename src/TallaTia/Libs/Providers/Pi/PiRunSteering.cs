namespace TallaTia.Libs.Providers.Pi;

public enum PiSteerResult
{
    Accepted,
    NotRunning,
    Failed,
}

public enum PiSteerOutcome
{
    /// <summary>pi confirmed the steering message.</summary>
    Delivered,

    /// <summary>pi refused it, or the run ended before it answered.</summary>
    Rejected,
}

public sealed class PiSteerOutcomeEventArgs(string steerId, PiSteerOutcome outcome) : EventArgs
{
    public string SteerId { get; } = steerId;

    public PiSteerOutcome Outcome { get; } = outcome;
}

/// <summary>
/// Handle through which a caller adds a steering message to a running pi run ("steer" command).
/// The provider attaches a writer while the run is going; a steer sent when none is attached is
/// not delivered.
/// </summary>
public sealed class PiRunSteering
{
    private readonly SteeringWriterSlot _slot = new();

    public event EventHandler<PiSteerOutcomeEventArgs>? OutcomeObserved;

    public async Task<PiSteerResult> SteerAsync(string steerId, string text, CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(steerId);
        try
        {
            return await _slot.WriteAsync(steerId, text, cancellationToken).ConfigureAwait(false) == true
                ? PiSteerResult.Accepted
                : PiSteerResult.NotRunning;
        }
        catch (IOException)
        {
            return PiSteerResult.Failed;
        }
    }

    internal void Attach(Func<string, string, CancellationToken, Task<bool>> writer) => _slot.Attach(writer);

    internal void Detach() => _slot.Detach();

    internal void Report(string steerId, PiSteerOutcome outcome)
        => OutcomeObserved?.Invoke(this, new PiSteerOutcomeEventArgs(steerId, outcome));
}

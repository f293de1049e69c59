namespace TallaTia.Libs.Providers;

/// <summary>
/// The writer a provider attaches to a run's steering handle while the run is going. WriteAsync
/// gives null when none is attached, else whether the run took the message; an IOException from
/// the writer passes up.
/// </summary>
internal sealed class SteeringWriterSlot
{
    private readonly object _gate = new();
    private Func<string, string, CancellationToken, Task<bool>>? _writer;

    public void Attach(Func<string, string, CancellationToken, Task<bool>> writer)
    {
        lock (_gate)
        {
            _writer = writer;
        }
    }

    public void Detach()
    {
        lock (_gate)
        {
            _writer = null;
        }
    }

    public async Task<bool?> WriteAsync(string steerId, string text, CancellationToken cancellationToken)
    {
        Func<string, string, CancellationToken, Task<bool>>? writer;
        lock (_gate)
        {
            writer = _writer;
        }

        return writer is null ? null : await writer(steerId, text, cancellationToken).ConfigureAwait(false);
    }
}

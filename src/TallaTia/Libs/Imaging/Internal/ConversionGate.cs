/*
 * Caps how many conversions run at once with a SemaphoreSlim. EnterAsync waits for a free slot and
 * hands back a Lease, and disposing the Lease frees the slot, so callers hold it in a using.
 */
namespace TallaTia.Libs.Imaging.Internal;

/// <summary>A concurrency gate shared by every conversion path, owned by one service instance.</summary>
internal sealed class ConversionGate
{
    private readonly SemaphoreSlim _slots;

    internal ConversionGate(int limit)
    {
        if (limit < 1)
        {
            throw new ArgumentOutOfRangeException(nameof(limit), limit, "The gate limit must be at least 1.");
        }

        Limit = limit;
        _slots = new SemaphoreSlim(limit, limit);
    }

    internal int Limit { get; }

    internal async Task<Lease> EnterAsync(CancellationToken cancellationToken)
    {
        // If cancelled while waiting, this throws without taking a slot, so no Lease exists to
        // release.
        await _slots.WaitAsync(cancellationToken).ConfigureAwait(false);
        return new Lease(_slots);
    }

    internal sealed class Lease : IDisposable
    {
        private readonly SemaphoreSlim _slots;
        private int _released;

        internal Lease(SemaphoreSlim slots)
        {
            _slots = slots;
        }

        public void Dispose()
        {
            // The exchange makes a second Dispose a no-op, so one lease never releases two slots.
            if (Interlocked.Exchange(ref _released, 1) == 0)
            {
                _slots.Release();
            }
        }
    }
}

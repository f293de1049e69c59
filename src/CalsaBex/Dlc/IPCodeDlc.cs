/*
 * Contract for a loadable DLC: its descriptor, its initialization, and the grant it reports.
 */
namespace CalsaBex.Dlc;

public interface IPCodeDlc
{
    DlcDescriptor Descriptor { get; }

    ValueTask InitializeAsync(CancellationToken cancellationToken = default);

    ValueTask<DlcGrantEnvelope> QueryGrantAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// The default returns null, so implementations without a handshake need not override it.
    /// </summary>
    ValueTask<DlcTrustHandshakeResponse?> ExchangeHandshakeAsync(
        DlcTrustHandshakeRequest request,
        CancellationToken cancellationToken = default)
    {
        return ValueTask.FromResult<DlcTrustHandshakeResponse?>(null);
    }
}

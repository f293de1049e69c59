/*
 * Holds a DLC descriptor, its grant envelope and the UTC verification time, all required at
 * initialization, plus an optional trust context.
 */
using System.Text.Json;

namespace CalsaBex.Dlc
{
    public sealed class VerifiedDlcGrant
    {
        public required DlcDescriptor Descriptor { get; init; }
        public required DlcGrantEnvelope Envelope { get; init; }
        public VerifiedDlcTrustContext? TrustContext { get; init; }
        public required DateTime VerifiedAtUtc { get; init; }
    }
}

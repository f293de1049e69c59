/*
 * Data carried by the DLC trust handshake: the host's request, the DLC's response, and the context
 * recorded once a response is verified. Signature fields sit outside the canonical payload that
 * the canonicalizer writes.
 */
namespace CalsaBex.Dlc;

public sealed class DlcTrustHandshakeRequest
{
    public string HostId { get; set; } = string.Empty;

    public string HostVersion { get; set; } = string.Empty;

    public string HostKeyId { get; set; } = string.Empty;

    public string SessionNonce { get; set; } = string.Empty;

    public string HostEphemeralPublicKey { get; set; } = string.Empty;

    /// <summary>
    /// The ordinal comparer makes keys case-sensitive; canonical output is sorted ordinally either
    /// way.
    /// </summary>
    public Dictionary<string, string> Metadata { get; set; } = new(StringComparer.Ordinal);

    public string Signature { get; set; } = string.Empty;
}

public sealed class DlcTrustHandshakeResponse
{
    public string DlcId { get; set; } = string.Empty;

    public string DlcKeyId { get; set; } = string.Empty;

    public string HostKeyId { get; set; } = string.Empty;

    public string SessionNonce { get; set; } = string.Empty;

    /// <summary>
    /// Optional; when present it is embedded in the response's canonical payload.
    /// </summary>
    public DlcGrantEnvelope? GrantEnvelope { get; set; }

    public string DlcEphemeralPublicKey { get; set; } = string.Empty;

    public string SharedKeyProof { get; set; } = string.Empty;

    public Dictionary<string, string> Metadata { get; set; } = new(StringComparer.Ordinal);

    public string Signature { get; set; } = string.Empty;
}

/// <summary>
/// Every member is required, so an instance cannot be created without all identity, nonce,
/// fingerprint and time values.
/// </summary>
public sealed class VerifiedDlcTrustContext
{
    public required string HostId { get; init; }

    public required string HostKeyId { get; init; }

    public required string DlcId { get; init; }

    public required string DlcKeyId { get; init; }

    public required string SessionNonce { get; init; }

    public required string SharedKeyFingerprint { get; init; }

    public required DateTime VerifiedAtUtc { get; init; }
}

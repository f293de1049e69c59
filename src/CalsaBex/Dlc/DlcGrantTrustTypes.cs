/*
 * Positional records holding a known DLC's signing key, the host key IDs it trusts, its release
 * keys by ID, and revoked release key IDs.
 */
namespace CalsaBex.Dlc
{
    public sealed record KnownDlcTrustDefinition(
        string DlcId,
        string KeyId,
        string PublicKeyPem,
        IReadOnlySet<string> TrustedHostKeyIds,
        IReadOnlyDictionary<string, KnownDlcReleaseKeyDefinition> ReleaseKeys,
        IReadOnlySet<string> RevokedReleaseKeyIds);

    /// <summary>
    /// Each release key has a UTC validity window and an authorization signature.
    /// </summary>
    public sealed record KnownDlcReleaseKeyDefinition(
        string DlcId,
        string KeyId,
        string PublicKeyPem,
        DateTime NotBeforeUtc,
        DateTime NotAfterUtc,
        string AuthorizationSignature);
}

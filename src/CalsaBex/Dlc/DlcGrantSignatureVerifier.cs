using System.Security.Cryptography;
using System.Text.Json;

namespace CalsaBex.Dlc;

/// <summary>
/// Checks a packaged grant against the known trust data: the grant must name the loaded DLC, be
/// signed (RSA, SHA-256, PKCS#1 v1.5) over its canonical payload by a release key of that DLC, and
/// be unexpired. The release key must be unrevoked, inside its validity window and authorized by
/// the DLC root key. Any failure rejects the grant.
/// </summary>
public sealed class DlcGrantSignatureVerifier
{
    /// <summary>
    /// A null envelope passes only for a DLC without a known grant definition, and then yields no
    /// verified grant. expectedHostSig, when given, must be a host signing key id that both the
    /// host registry and the DLC trust.
    /// </summary>
    [System.Reflection.Obfuscation(Feature = "ultra", Exclude = false)]
    public bool TryVerify(
        DlcDescriptor descriptor,
        DlcGrantEnvelope? envelope,
        string? expectedHostSig,
        out VerifiedDlcGrant? verifiedGrant,
        out string? failureReason)
    {
        ArgumentNullException.ThrowIfNull(descriptor);
        verifiedGrant = null;
        var nowUtc = DateTime.UtcNow;

        var hasDefinition = KnownDlcGrantDefinitions.TryGetDlcDefinition(descriptor.DlcId, out var definition);
        if (envelope is null)
        {
            failureReason = hasDefinition ? $"DLC '{descriptor.DlcId}' requires a signed grant." : null;
            return !hasDefinition;
        }

        if (!string.Equals(envelope.DlcId, descriptor.DlcId, StringComparison.Ordinal))
        {
            failureReason = $"Grant dlcId '{envelope.DlcId}' does not match DLC '{descriptor.DlcId}'.";
            return false;
        }

        if (!hasDefinition)
        {
            failureReason = $"DLC '{descriptor.DlcId}' has no trusted grant definition.";
            return false;
        }

        if (!KnownDlcGrantDefinitions.TryResolveReleaseKey(envelope.DlcId, envelope.KeyId, out var releaseKey))
        {
            failureReason = $"Grant key '{envelope.KeyId}' is not a release key of DLC '{envelope.DlcId}'.";
            return false;
        }

        if (KnownDlcGrantDefinitions.IsReleaseKeyRevoked(envelope.DlcId, envelope.KeyId))
        {
            failureReason = $"Grant key '{envelope.KeyId}' has been revoked.";
            return false;
        }

        if (nowUtc < releaseKey.NotBeforeUtc || nowUtc > releaseKey.NotAfterUtc)
        {
            failureReason = $"Grant key '{envelope.KeyId}' is outside its validity window.";
            return false;
        }

        if (!VerifySignature(KnownDlcGrantDefinitions.RootPublicKeyPem, WriteReleaseKeyPayload(releaseKey), releaseKey.AuthorizationSignature))
        {
            failureReason = $"Grant key '{envelope.KeyId}' is not authorized by the DLC root key.";
            return false;
        }

        if (!VerifySignature(releaseKey.PublicKeyPem, DlcGrantPayloadCanonicalizer.WriteCanonicalPayload(envelope), envelope.Signature))
        {
            failureReason = $"Grant signature for DLC '{envelope.DlcId}' is invalid.";
            return false;
        }

        if (envelope.ExpiresAtUtc.HasValue && DlcGrantPayloadCanonicalizer.NormalizeUtc(envelope.ExpiresAtUtc.Value) <= nowUtc)
        {
            failureReason = $"Grant for DLC '{envelope.DlcId}' expired at {envelope.ExpiresAtUtc.Value:O}.";
            return false;
        }

        if (expectedHostSig is not null
            && (!KnownDlcGrantDefinitions.IsTrustedHostKey(expectedHostSig) || !definition.TrustedHostKeyIds.Contains(expectedHostSig)))
        {
            failureReason = $"Host key '{expectedHostSig}' is not trusted by DLC '{envelope.DlcId}'.";
            return false;
        }

        failureReason = null;
        verifiedGrant = new VerifiedDlcGrant
        {
            Descriptor = descriptor,
            Envelope = envelope,
            VerifiedAtUtc = nowUtc
        };
        return true;
    }

    /// <summary>
    /// The bytes the root key signs for a release key: its DLC id, key id, PEM (LF line ends) and
    /// UTC validity bounds in round-trip form.
    /// </summary>
    private static byte[] WriteReleaseKeyPayload(KnownDlcReleaseKeyDefinition releaseKey)
    {
        using var stream = new MemoryStream();
        using (var writer = new Utf8JsonWriter(stream))
        {
            writer.WriteStartObject();
            writer.WriteString("dlcId", releaseKey.DlcId);
            writer.WriteString("keyId", releaseKey.KeyId);
            writer.WriteString("publicKeyPem", NormalizePem(releaseKey.PublicKeyPem));
            writer.WriteString("notBeforeUtc", DlcGrantPayloadCanonicalizer.NormalizeUtc(releaseKey.NotBeforeUtc).ToString("O"));
            writer.WriteString("notAfterUtc", DlcGrantPayloadCanonicalizer.NormalizeUtc(releaseKey.NotAfterUtc).ToString("O"));
            writer.WriteEndObject();
        }

        return stream.ToArray();
    }

    private static string NormalizePem(string pem) => pem.Replace("\r\n", "\n").Trim();

    private static bool VerifySignature(string publicKeyPem, byte[] payload, string signatureBase64)
    {
        if (string.IsNullOrWhiteSpace(signatureBase64))
        {
            return false;
        }

        try
        {
            using var rsa = RSA.Create();
            rsa.ImportFromPem(publicKeyPem);
            return rsa.VerifyData(payload, Convert.FromBase64String(signatureBase64), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        }
        catch (FormatException)
        {
            return false;
        }
        catch (CryptographicException)
        {
            return false;
        }
    }
}

/*
 * Produces deterministic UTF-8 JSON bytes for handshake messages, so both sides sign and verify
 * identical input, and derives HMAC and hash values from a negotiated shared key. Properties are
 * written in a fixed order and metadata keys are sorted ordinally. Each message's Signature
 * property is left out, so the bytes can be signed and the signature carried alongside.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace CalsaBex.Dlc;

public static class DlcTrustHandshakeCanonicalizer
{
    public static byte[] WriteCanonicalPayload(DlcTrustHandshakeRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);

        using var stream = new MemoryStream();
        using var writer = new Utf8JsonWriter(stream);
        writer.WriteStartObject();
        writer.WriteString("hostId", request.HostId);
        writer.WriteString("hostVersion", request.HostVersion);
        writer.WriteString("hostKeyId", request.HostKeyId);
        writer.WriteString("sessionNonce", request.SessionNonce);
        writer.WriteString("hostEphemeralPublicKey", request.HostEphemeralPublicKey);
        writer.WritePropertyName("metadata");
        WriteOrderedMetadata(writer, request.Metadata);
        writer.WriteEndObject();
        // The writer buffers internally; without Flush the stream would lack trailing bytes when
        // ToArray runs.
        writer.Flush();
        return stream.ToArray();
    }

    public static byte[] WriteCanonicalPayload(DlcTrustHandshakeResponse response)
    {
        ArgumentNullException.ThrowIfNull(response);

        using var stream = new MemoryStream();
        using var writer = new Utf8JsonWriter(stream);
        writer.WriteStartObject();
        writer.WriteString("dlcId", response.DlcId);
        writer.WriteString("dlcKeyId", response.DlcKeyId);
        writer.WriteString("hostKeyId", response.HostKeyId);
        writer.WriteString("sessionNonce", response.SessionNonce);
        writer.WriteString("dlcEphemeralPublicKey", response.DlcEphemeralPublicKey);
        writer.WriteString("sharedKeyProof", response.SharedKeyProof);
        writer.WritePropertyName("metadata");
        WriteOrderedMetadata(writer, response.Metadata);

        // The grant envelope is nested as Base64 of its own canonical bytes and is omitted
        // entirely when null, so responses with and without an envelope produce different
        // payloads.
        if (response.GrantEnvelope is not null)
        {
            writer.WriteBase64String("grantEnvelope", DlcGrantPayloadCanonicalizer.WriteCanonicalPayload(response.GrantEnvelope));
        }

        writer.WriteEndObject();
        writer.Flush();
        return stream.ToArray();
    }

    public static string CreateSharedKeyProof(byte[] sharedKey, string sessionNonce, string dlcId)
    {
        ArgumentNullException.ThrowIfNull(sharedKey);
        ArgumentException.ThrowIfNullOrWhiteSpace(sessionNonce);
        ArgumentException.ThrowIfNullOrWhiteSpace(dlcId);
        // HMAC-SHA256 over the UTF-8 bytes of "{sessionNonce}|{dlcId}"; the 32-byte hash becomes a
        // 44-character Base64 string.
        using var hmac = new HMACSHA256(sharedKey);
        var material = Encoding.UTF8.GetBytes($"{sessionNonce}|{dlcId}");
        return Convert.ToBase64String(hmac.ComputeHash(material));
    }

    public static string BuildSharedKeyFingerprint(byte[] sharedKey)
    {
        ArgumentNullException.ThrowIfNull(sharedKey);
        // SHA-256 rendered as 64 uppercase hex characters.
        return Convert.ToHexString(SHA256.HashData(sharedKey));
    }

    private static void WriteOrderedMetadata(Utf8JsonWriter writer, Dictionary<string, string> metadata)
    {
        writer.WriteStartObject();
        // Sorting ordinally makes the output independent of the dictionary's comparer and
        // insertion order; a null metadata dictionary makes OrderBy throw.
        foreach (var item in metadata.OrderBy(item => item.Key, StringComparer.Ordinal))
        {
            writer.WriteString(item.Key, item.Value);
        }

        writer.WriteEndObject();
    }
}

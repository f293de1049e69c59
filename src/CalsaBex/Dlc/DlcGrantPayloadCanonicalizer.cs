/*
 * Writes a grant envelope as UTF-8 JSON bytes in a fixed form: code sets the field order, metadata
 * is sorted by key, timestamps become UTC round-trip text, and Signature is left out. Equal
 * envelopes therefore yield equal bytes.
 */
using System.Text.Json;

namespace CalsaBex.Dlc;

internal static class DlcGrantPayloadCanonicalizer
{
    public static byte[] WriteCanonicalPayload(DlcGrantEnvelope envelope)
    {
        ArgumentNullException.ThrowIfNull(envelope);

        using var stream = new MemoryStream();
        using (var writer = new Utf8JsonWriter(stream))
        {
            writer.WriteStartObject();
            writer.WriteString("dlcId", envelope.DlcId);
            writer.WriteString("keyId", envelope.KeyId);
            writer.WriteString("grantType", envelope.GrantType);
            writer.WriteNumber("schemaVersion", envelope.SchemaVersion);
            writer.WriteNumber("maxConcurrentSessions", envelope.MaxConcurrentSessions);
            writer.WriteString("issuedAtUtc", NormalizeUtc(envelope.IssuedAtUtc).ToString("O"));

            // When there is no expiry, expiresAtUtc is left out rather than written as null.
            if (envelope.ExpiresAtUtc.HasValue)
            {
                writer.WriteString("expiresAtUtc", NormalizeUtc(envelope.ExpiresAtUtc.Value).ToString("O"));
            }

            writer.WritePropertyName("metadata");
            writer.WriteStartObject();
            // The ordinal sort makes key order independent of insertion order and culture, so "B"
            // comes before "a".
            foreach (var pair in envelope.Metadata.OrderBy(pair => pair.Key, StringComparer.Ordinal))
            {
                writer.WriteString(pair.Key, pair.Value);
            }

            writer.WriteEndObject();
            writer.WriteEndObject();
        }

        // The stream is read only after the writer is disposed, which flushes its buffered output
        // into it.
        return stream.ToArray();
    }

    /// <summary>
    /// An Unspecified kind is relabelled as UTC without shifting the clock value, while Local is
    /// converted.
    /// </summary>
    public static DateTime NormalizeUtc(DateTime value) => value.Kind switch
    {
        DateTimeKind.Utc => value,
        DateTimeKind.Local => value.ToUniversalTime(),
        _ => DateTime.SpecifyKind(value, DateTimeKind.Utc)
    };
}

/*
 * Mutable shape of a grant file. Signature sits beside the other fields but is not part of the
 * payload the canonicalizer writes.
 */
namespace CalsaBex.Dlc;

public sealed class DlcGrantEnvelope
{
    public int SchemaVersion { get; set; } = 1;
    public string DlcId { get; set; } = string.Empty;
    public string KeyId { get; set; } = string.Empty;
    public string GrantType { get; set; } = string.Empty;
    public int MaxConcurrentSessions { get; set; }
    public DateTime IssuedAtUtc { get; set; }
    public DateTime? ExpiresAtUtc { get; set; }
    public Dictionary<string, string> Metadata { get; set; } = new(StringComparer.Ordinal);
    public string Signature { get; set; } = string.Empty;
}

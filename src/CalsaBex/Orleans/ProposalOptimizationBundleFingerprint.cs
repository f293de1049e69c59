namespace CalsaBex.Orleans;

/// <summary>
/// Stable fingerprint of a proposal's title and description.
///
/// Normalization: CRLF -> LF and outer trim. Hash is FNV-1a 32-bit lowercase
/// hex -- cheap, deterministic across processes/machines, and short.
///
/// This is *not* cryptographic. It guards against accidental modification,
/// not against an adversarial caller forcing collisions.
/// </summary>
internal static class ProposalOptimizationBundleFingerprint
{
    internal static string Compute(string? title, string? description)
    {
        // The separator keeps ("a\n---", "") and ("a", "---") apart only to the extent that inputs
        // do not contain it; null and whitespace both count as empty.
        var normalized = (Normalize(title)) + "\n---\n" + (Normalize(description));
        const uint offsetBasis = 2166136261u;
        const uint prime = 16777619u;

        uint hash = offsetBasis;
        foreach (var ch in normalized)
        {
            // XOR then multiply is FNV-1a. It runs on UTF-16 code units, not bytes, so values
            // differ from byte-based FNV-1a for non-ASCII text.
            hash ^= ch;
            hash *= prime;
        }

        // Always eight lowercase hex digits, zero-padded.
        return hash.ToString("x8");
    }

    private static string Normalize(string? value) =>
        string.IsNullOrWhiteSpace(value)
            ? string.Empty
            : value.Replace("\r\n", "\n", StringComparison.Ordinal).Trim();
}

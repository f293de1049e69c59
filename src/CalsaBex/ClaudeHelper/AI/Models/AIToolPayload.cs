/*
 * Immutable record holding tool payload text alongside a preview, truncation flag and original
 * length.
 */
namespace CalsaBex.ClaudeHelper.AI.Models
{
    public record AIToolPayload
    {
        public string? Content { get; init; }
        public string? Preview { get; init; }
        public bool IsTruncated { get; init; }
        public int OriginalLength { get; init; }
        public string? Structured { get; init; }
    }
}

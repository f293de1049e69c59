/*
 * Outcome of a connection test against a named provider, with its timing, an error message and
 * optional details of a response check.
 */
namespace CalsaBex.ClaudeHelper.AI.Models
{
    /// <summary>
    /// 提供商連線測試結果
    /// </summary>
    public record ProviderTestResult
    {
        public required string ProviderName { get; init; }

        public bool Success { get; init; }

        public long ResponseTimeMs { get; init; }

        public string? ErrorMessage { get; init; }

        /// <summary>
        /// Defaults to the UTC moment the record is created.
        /// </summary>
        public DateTimeOffset Timestamp { get; init; } = DateTimeOffset.UtcNow;

        public string? ValidationMode { get; init; }

        public string? CheckedModel { get; init; }

        public bool? ValidationPassed { get; init; }

        public string? ExpectedResponse { get; init; }

        public string? ActualResponse { get; init; }

        public string? NormalizedResponse { get; init; }
    }
}

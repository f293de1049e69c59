/*
 * Flags that say which features an AI provider supports; each one is false unless it is set when
 * the record is made.
 */
namespace CalsaBex.ClaudeHelper.AI.Models
{
    /// <summary>
    /// 提供商支援的功能
    /// </summary>
    public record ProviderCapabilities
    {
        public bool SupportsStreaming { get; init; }

        public bool SupportsTools { get; init; }

        public bool SupportsSystemMessages { get; init; }

        public bool SupportsArtifacts { get; init; }

        /// <summary>
        /// 執行中可否插入引導訊息 (steering)
        /// </summary>
        public bool SupportsRunSteering { get; init; }
    }
}

namespace CalsaBex.ClaudeHelper.AI.Models
{
    /// <summary>
    /// Token 使用量統計
    /// </summary>
    public record TokenUsage
    {
        /// <summary>
        /// 提示 Token 數
        /// </summary>
        public int PromptTokens { get; init; }

        /// <summary>
        /// 從快取讀取的提示 Token 數
        /// </summary>
        public int CachedPromptTokens { get; init; }

        /// <summary>
        /// 完成 Token 數
        /// </summary>
        public int CompletionTokens { get; init; }

        /// <summary>
        /// 從快取讀取的完成 Token 數
        /// </summary>
        public int CachedCompletionTokens { get; init; }

        /// <summary>
        /// 推理 Token 數
        /// </summary>
        public int ReasoningTokens { get; init; }

        /// <summary>
        /// 總 Token 數
        /// </summary>
        public int TotalTokens => PromptTokens + CompletionTokens;
    }
}

namespace CalsaBex.ClaudeHelper.AI.Models
{
    /// <summary>
    /// AI 回應结果
    /// </summary>
    public record AIResponse
    {
        /// <summary>
        /// AI 生成的完整内容
        /// </summary>
        public required string Content { get; init; }

        /// <summary>
        /// 工具呼叫列表（當 AI 決定呼叫工具時）
        /// </summary>
        public IReadOnlyList<AIToolCall> ToolCalls { get; init; } = Array.Empty<AIToolCall>();

        /// <summary>
        /// Token 使用量統計
        /// </summary>
        public TokenUsage? Usage { get; init; } = new TokenUsage();

        /// <summary>
        /// 結束原因
        /// </summary>
        public FinishReason FinishReason { get; init; }

        /// <summary>
        /// AI 回應完成時间
        /// </summary>
        public DateTimeOffset CompletedAt { get; init; } = DateTimeOffset.UtcNow;

        /// <summary>
        /// Provider 名稱
        /// </summary>
        public string? Provider { get; init; }

        /// <summary>
        /// AI 模型名稱
        /// </summary>
        public string? Model { get; init; }
    }
}

using CalsaBex.ClaudeHelper.Types;

namespace CalsaBex.ClaudeHelper.AI.Models
{
    /// <summary>
    /// 對話訊息
    /// </summary>
    public record AIMessage
    {
        /// <summary>
        /// 訊息角色
        /// </summary>
        public required MessageRole Role { get; init; }

        /// <summary>
        /// 訊息內容
        /// </summary>
        public string? Content { get; init; }

        /// <summary>
        /// 工具呼叫 ID（當角色為 Tool 時）
        /// </summary>
        public string? ToolCallId { get; init; }

        /// <summary>
        /// 工具名稱（當角色為 Tool 時）
        /// </summary>
        public string? ToolName { get; init; }
    }
}

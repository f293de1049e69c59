using TallaTia.Libs.Core.AgentWork;
using CalsaBex.ClaudeHelper.AI.Mappers;
using CalsaBex.ClaudeHelper.Types;
using CalsaBex.Models;
using System.Text.Json.Serialization;

namespace CalsaBex.ClaudeHelper.AI.Models
{
    /// <summary>
    /// AI 請求參數
    /// </summary>
    public record AIRequest
    {
        /// <summary>
        /// 使用者訊息（主要提示詞）
        /// </summary>
        public required string Prompt { get; init; }

        /// <summary>
        /// 系統訊息（AI 行為指引）
        /// </summary>
        public string? SystemMessage { get; init; }

        /// <summary>
        /// 執行期圖片 references，供 provider 直接走 ACP image block
        /// </summary>
        public IReadOnlyList<ChatImageExecutionContextItem> ImageContexts { get; init; } = Array.Empty<ChatImageExecutionContextItem>();

        /// <summary>
        /// 對話歷史（可選）
        /// </summary>
        public IReadOnlyList<AIMessage> Messages { get; init; } = Array.Empty<AIMessage>();

        /// <summary>
        /// 溫度參數 (0.0 - 2.0)
        /// 較高的值會增加隨機性，較低的值會更確定性
        /// </summary>
        public float Temperature { get; init; } = 0.7f;

        /// <summary>
        /// 最大 Token 數
        /// </summary>
        public int MaxTokens { get; init; } = 4096;

        /// <summary>
        /// 可用工具定義（可選）
        /// 當提供時，AI 可以決定是否呼叫這些工具
        /// </summary>
        public IReadOnlyList<AITool> Tools { get; init; } = Array.Empty<AITool>();

        /// <summary>
        /// 額外選項（可選）
        /// </summary>
        public AIRequestOptions? Options { get; init; }

        /// <summary>
        /// AI 模型名稱（可選）
        /// 指定要使用的模型，例如："claude-3-haiku-20240307", "gpt-4o-mini"
        /// </summary>
        public string? Model { get; init; }

        /// <summary>
        /// CLI 命令提示詞（可選）
        /// CLI Action 自動注入的動態命令，告知 AI 當前任務情境
        /// </summary>
        public string? CommandPrompt { get; init; }

        /// <summary>
        /// CLI 工作目錄（可選）
        /// 命令執行時的工作目錄，AI 可以在此目錄下執行 git、npm 等操作
        /// </summary>
        public string? WorkingDirectory { get; init; }

        /// <summary>
        /// 允許使用的工具列表（可選）
        /// 例如：["Read", "Write", "Edit", "Bash"]
        /// 為空時使用 CLI 預設設定
        /// </summary>
        public string[]? AllowedTools { get; init; } = Array.Empty<string>();

        /// <summary>
        /// 權限模式
        /// 控制 Claude Code CLI 的權限行為
        /// Default 需要用戶確認敏感操作
        /// AcceptEdits 自動接受編輯操作
        /// BypassPermissions 跳過所有權限檢查（危險）
        /// </summary>
        public PermissionMode PermissionMode { get; init; }

        /// <summary>
        /// CESSION 工作工作階段 ID（必要）
        /// 用於識別 CLI 工作工作階段與 Orleans Grain 的對應關係
        /// 所有 AI 請求都必須提供此 ID
        /// </summary>
        public required CessionId? CessionId { get; init; }

        /// <summary>
        /// HERO AI Provider ID（可選）
        /// 指定使用哪個已配置的 AI Provider
        /// null 表示使用 AiProviderProvider（資料庫儲存）
        /// </summary>
        public string? HeroId { get; init; }

        /// <summary>
        /// 執行過程 ID（可選）
        /// 用於取消操作的 ID
        /// </summary>
        public string? ExecutionMessageId { get; init; }

        /// <summary>
        /// 專案 ID（可選）
        /// 用於將 log 分類到對應的專案目錄中
        /// </summary>
        public string? ProjectId { get; init; }

        /// <summary>
        /// 操作名稱（可選）
        /// 用於辨識此次 AI 請求的用途，便於效能監控與事件工具
        /// </summary>
        public string? OperationName { get; init; }

        /// <summary>
        /// 用戶 ID（可選）
        /// 用於將 log 分類到對應的用戶子目錄中
        /// 當 CliSenderId 存在時，userId 必須存在
        /// </summary>
        public string? UserId { get; init; }

        /// <summary>
        /// 偏好語言（可選）
        /// 用戶選擇的語言偏好（如 zh-TW, en-US）
        /// 用於決定 AI 生成內容的語言
        /// </summary>
        public string? LanguagePreference { get; init; }

        /// <summary>
        /// 用戶輸入回調處理器（可選）
        /// 當 provider 需要用戶選擇時調用此回調
        /// </summary>
        [JsonIgnore]
        public Func<AIUserQuestionRequest, CancellationToken, Task<AIUserQuestionResponse?>>? UserInputHandler { get; init; }

        /// <summary>
        /// Steering 運行時控制入口（可選）
        /// </summary>
        [JsonIgnore]
        public AIRunSteering? Steering { get; init; }

        /// <summary>
        /// Excluded from JSON like the other callbacks, so a request that is serialized and read
        /// back has this sink set to null. Being internal, only code in this assembly can set it. A
        /// copy made with `with` shares the same delegate instance as the original.
        /// </summary>
        [JsonIgnore]
        internal Action<AgentWorkSnapshot>? AgentWorkSnapshotSink { get; init; }

        /// <summary>
        /// Follows the same rules as the snapshot sink above: it is never written to JSON, only
        /// this assembly can assign it, and it stays null unless set. Code that invokes it must
        /// allow for null.
        /// </summary>
        [JsonIgnore]
        internal Action<AIStreamingChunk>? SteerOutcomeSink { get; init; }
    }
}

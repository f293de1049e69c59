namespace CalsaBex.ClaudeHelper.AI.Models
{
    /// <summary>
    /// AI 請求額外選項
    /// </summary>
    public record AIRequestOptions
    {
        /// <summary>
        /// Provider 特定設定
        /// 不同的 provider 可能有特定的參數需求
        /// </summary>
        public IDictionary<string, object> Settings { get; init; } = new Dictionary<string, object>();
    }
}

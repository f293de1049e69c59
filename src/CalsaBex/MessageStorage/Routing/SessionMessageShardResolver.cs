using CalsaBex.Models;

namespace CalsaBex.MessageStorage.Routing;

/// <summary>
/// 会话消息分片解析器。
/// 取会话 ID（GUID）十六进制形式的最后两位作为分片键。
/// </summary>
public class SessionMessageShardResolver
{
    /// <summary>
    /// 解析会话对应的分片键。
    /// </summary>
    /// <param name="sessionId">会话 ID。</param>
    /// <returns>两位小写十六进制分片键。</returns>
    public string Resolve(SessionId sessionId)
    {
        // Guid.Parse throws if the value is not a GUID. "N" gives 32 hex digits, so the last two
        // give 256 keys, "00" to "ff".
        var hex = Guid.Parse(sessionId.Value).ToString("N").ToLowerInvariant();
        return hex.Substring(hex.Length - 2);
    }
}

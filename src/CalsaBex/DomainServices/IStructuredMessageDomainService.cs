using CalsaBex.Models;

namespace CalsaBex.DomainServices
{
    /// <summary>
    /// 结构化消息领域服务接口
    /// </summary>
    public interface IStructuredMessageDomainService
    {
        /// <summary>
        /// 创建用户消息
        /// </summary>
        /// <param name="sessionId">会话ID</param>
        /// <param name="content">消息内容</param>
        /// <param name="format">内容格式</param>
        /// <param name="metadata">元数据</param>
        /// <param name="mode">消息模式（默认：Readonly）</param>
        Task<SessionMessage> CreateUserMessageAsync(
            SessionId sessionId,
            string content,
            TextFormat format = TextFormat.Plain,
            Dictionary<string, object>? metadata = null,
            MessageMode mode = MessageMode.Readonly,
            string? provider = null,
            IReadOnlyList<SessionMessageImageReference>? imageRefs = null);

        /// <summary>
        /// 保存消息
        /// </summary>
        /// <param name="message">消息对象</param>
        Task<SessionMessage> SaveMessageAsync(SessionMessage message);
        
        /// <summary>
        /// 获取会话的所有消息
        /// </summary>
        /// <param name="sessionId">会话ID</param>
        Task<List<SessionMessage>> GetSessionMessagesAsync(SessionId sessionId);
        
        /// <summary>
        /// 获取单个消息
        /// </summary>
        /// <param name="messageId">消息ID</param>
        Task<SessionMessage?> GetMessageAsync(Guid messageId);
        
        /// <summary>
        /// 删除消息
        /// </summary>
        /// <param name="messageId">消息ID</param>
        Task<bool> DeleteMessageAsync(Guid messageId);
        
        /// <summary>
        /// 更新消息元数据
        /// </summary>
        /// <param name="messageId">消息ID</param>
        /// <param name="metadata">更新的元数据</param>
        Task<bool> UpdateMessageMetadataAsync(Guid messageId, Dictionary<string, object> metadata);

        /// <summary>
        /// 获取会话作用域内的单个消息。
        /// </summary>
        Task<SessionMessage?> GetMessageAsync(SessionId sessionId, Guid messageId);

        /// <summary>
        /// 更新会话作用域内的消息元数据。
        /// </summary>
        Task<bool> UpdateMessageMetadataAsync(SessionId sessionId, Guid messageId, Dictionary<string, object> metadata);
    }
}

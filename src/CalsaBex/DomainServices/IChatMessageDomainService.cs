using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Services;
using CalsaBex.Models;

namespace CalsaBex.DomainServices
{
    /// <summary>
    /// 聊天消息领域服务接口
    /// </summary>
    public interface IChatMessageDomainService : IDomainService, ITransientDependency
    {
        /// <summary>
        /// 创建消息
        /// </summary>
        /// <param name="sessionId">会话ID</param>
        /// <param name="type">消息类型</param>
        /// <param name="metadata">元数据</param>
        /// <returns>消息对象</returns>
        Task<SessionMessage> CreateMessageAsync(SessionId sessionId, MessageType type, string? metadata = null);

        /// <summary>
        /// 更新消息内容
        /// </summary>
        /// <param name="messageId">消息ID</param>
        /// <param name="content">新内容</param>
        /// <returns>更新后的消息对象</returns>
        Task<SessionMessage> UpdateMessageAsync(Guid messageId, string content);

        /// <summary>
        /// 删除消息
        /// </summary>
        /// <param name="messageId">消息ID</param>
        Task DeleteMessageAsync(Guid messageId);

        /// <summary>
        /// 获取消息详情
        /// </summary>
        /// <param name="messageId">消息ID</param>
        /// <returns>消息对象</returns>
        Task<SessionMessage> GetMessageAsync(Guid messageId);

        /// <summary>
        /// 检查用户是否有权限访问消息
        /// </summary>
        /// <param name="messageId">消息ID</param>
        /// <param name="userId">用户ID</param>
        /// <returns>是否有权限</returns>
        Task<bool> CanUserAccessMessageAsync(Guid messageId, Guid userId);

        /// <summary>
        /// 标记消息为已读
        /// </summary>
        /// <param name="messageId">消息ID</param>
        /// <param name="userId">用户ID</param>
        Task MarkMessageAsReadAsync(Guid messageId, Guid userId);

        /// <summary>
        /// 从消息正文中提取元数据
        /// </summary>
        Task<string?> ExtractMetadataFromContentAsync(string content);
    }
}

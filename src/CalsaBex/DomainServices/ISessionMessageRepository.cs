using System.Linq;
using CalsaBex.Models;
using Volo.Abp.Domain.Repositories;

namespace CalsaBex.DomainServices
{
    /// <summary>
    /// Legacy EF Core session message repository contract.
    /// Keep this interface only for old infrastructure implementations and
    /// SessionMessageRepository-specific query behavior; new session message
    /// reads and writes should use ISessionMessageStore instead.
    /// </summary>
    [Obsolete("Use ISessionMessageStore for new session message reads and writes. This EF Core repository remains for legacy compatibility only.")]
    public interface ISessionMessageRepository : IRepository<SessionMessage, Guid>
    {
        
        /// <summary>
        /// 异步根据会话ID获取可查询的消息
        /// </summary>
        Task<IQueryable<SessionMessage>> GetQueryableAsync(SessionId sessionId);
    }
}

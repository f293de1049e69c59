using Volo.Abp.Domain.Repositories;
using CalsaBex.Models;

namespace CalsaBex.DomainServices
{
    /// <summary>
    /// 会话状态记录仓储接口
    /// </summary>
    public interface ISessionStateRecordRepository : IRepository<SessionStateRecord, Guid>
    {
        /// <summary>
        /// 异步根据日期范围获取状态记录
        /// </summary>
        Task<List<SessionStateRecord>> GetRecordsByDateRangeAsync(DateTime start, DateTime end);
        
        /// <summary>
        /// 记录状态变化
        /// </summary>
        /// <param name="sessionId">会话ID</param>
        /// <param name="status">新状态</param>
        /// <param name="recordDate">记录日期</param>
        Task RecordStateChangeAsync(Guid sessionId, SessionStatus status, DateTime recordDate);
    }
}

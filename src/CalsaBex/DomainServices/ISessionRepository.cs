/*
 * Session repository over the generic ABP repository keyed by SessionId. Reads filter sessions by
 * type, by one or more projects, or by a date range, and GetMaxCodeByProjectIdAsync returns a
 * nullable SessionCode. Writes update single fields by session id and return a bool. The two
 * IfUnchanged methods compare and set: a caller first reads the current title and metadata, then
 * passes them back as expected values together with the new ones. Proposal-name calls check
 * whether a name is in use within a project, optionally excluding the caller's own session, and
 * list the names already used there.
 */
using CalsaBex.Models;
using Volo.Abp.Domain.Repositories;

namespace CalsaBex.DomainServices
{
    /// <summary>
    /// 会话仓储接口
    /// </summary>
    public interface ISessionRepository : IRepository<Session, SessionId>
    {
        /// <summary>
        /// 异步根据会话类型获取会话
        /// </summary>
        Task<List<Session>> GetSessionsByTypeAsync(SessionType type);
        
        /// <summary>
        /// 异步根据项目ID获取会话（按编号排序）
        /// </summary>
        Task<List<Session>> GetSessionsByProjectIdOrderedByCodeAsync(ProjectId projectId);
        
        /// <summary>
        /// 异步获取会话列表
        /// </summary>
        Task<List<Session>> GetListAsync();

        /// <summary>
        /// 直接插入会话
        /// </summary>
        Task<Session> InsertDirectAsync(Session session, CancellationToken cancellationToken = default);

        /// <summary>
        /// 异步获取指定项目下会话的最大编号
        /// </summary>
        Task<SessionCode?> GetMaxCodeByProjectIdAsync(ProjectId projectId);
        
        /// <summary>
        /// 异步批量获取多个项目下的会话
        /// </summary>
        /// <param name="projectIds">项目ID列表</param>
        /// <returns>会话列表</returns>
        Task<List<Session>> GetSessionsByProjectIdsAsync(IEnumerable<ProjectId> projectIds);

        /// <summary>
        /// Returns a dedicated snapshot type rather than a full Session, and the result is
        /// nullable, so callers must handle an id that yields no snapshot.
        /// </summary>
        Task<ProposalNameCorrectionSessionSnapshot?> GetProposalNameCorrectionSnapshotAsync(
            SessionId sessionId,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// 异步根据日期范围获取会话
        /// </summary>
        /// <param name="startDate">开始日期</param>
        /// <param name="endDate">结束日期</param>
        /// <returns>会话列表</returns>
        Task<List<Session>> GetSessionsByDateRangeAsync(DateTime startDate, DateTime endDate);
        
        /// <summary>
        /// 异步更新会话描述
        /// </summary>
        Task<bool> UpdateDescriptionAsync(SessionId sessionId, string description, CancellationToken cancellationToken = default);

        /// <summary>
        /// 异步更新会话标题
        /// </summary>
        Task<bool> UpdateTitleAsync(SessionId sessionId, string title, CancellationToken cancellationToken = default);

        /// <summary>
        /// 异步更新会话提案名称
        /// </summary>
        Task<bool> UpdateProposalNameAsync(SessionId sessionId, string proposalName, CancellationToken cancellationToken = default);

        /// <summary>
        /// 异步更新匹配指定标题与元数据快照后的会话标题和元数据
        /// </summary>
        Task<bool> UpdateTitleAndMetadataIfUnchangedAsync(
            SessionId sessionId,
            string expectedTitle,
            string expectedMetadata,
            string title,
            string metadata,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// 异步更新匹配指定元数据快照后的会话元数据
        /// </summary>
        Task<bool> UpdateMetadataIfUnchangedAsync(
            SessionId sessionId,
            string expectedMetadata,
            string metadata,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// 检查指定项目中是否已存在相同名称的提案
        /// </summary>
        Task<bool> IsProposalNameInUseAsync(
            ProjectId projectId,
            string proposalName,
            SessionId? currentSessionId = null,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// 获取项目下已使用的所有提案名称
        /// </summary>
        Task<IReadOnlyList<string>> GetProposalNamesByProjectAsync(ProjectId projectId, CancellationToken cancellationToken = default);
    }
}

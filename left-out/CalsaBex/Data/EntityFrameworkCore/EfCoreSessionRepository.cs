    /*
     * Provides the Entity Framework Core data access for Session entities: list queries filtered
     * by type, project, several projects or a creation-date range, a lookup of a project's highest
     * session code, and single-column updates. The type, all-sessions and multi-project lists are
     * loaded from the database and then ordered in memory by SortSessionsStable. The per-project
     * list and the max-code query sort in the database instead. The three update methods write one
     * column with a direct UPDATE statement rather than loading entities.
     */
    using Microsoft.EntityFrameworkCore;
    using CalsaBex.DomainServices;
    using CalsaBex.Models;
    using System.Linq;
    using Volo.Abp.Domain.Repositories.EntityFrameworkCore;
    using Volo.Abp.EntityFrameworkCore;

    namespace CalsaBex.Data.EntityFrameworkCore;

    /// <summary>
    /// Session 仓储实现，负责与底层数据库交互，实现 Session 相关的数据访问操作
    /// </summary>
    [AutoConstructor]
    public partial class EfCoreSessionRepository 
        : EfCoreRepository<PCodeDbContext, Session, SessionId>,
          ISessionRepository
    {
        /// <summary>
        /// 根据 会话类型, 获取所有会话详情列表（带排序）
        /// </summary>
        /// <param name="type">会话类型</param>
        public async Task<List<Session>> GetSessionsByTypeAsync(
            SessionType type)
        {
            // Only the type filter runs in SQL. The two-group ordering is applied after
            // materialization.
            var sessions = await (await GetDbContextAsync())
                .Sessions.Where(s => s.Type == type)
                .ToListAsync();

            return SortSessionsStable(sessions);
        }

        /// <summary>
        /// 根据项目Id获取会话列表（按 Code 升序排序）
        /// </summary>
        /// <param name="projectId">项目Id</param>
        /// <returns>会话实体列表（按Code升序排序）</returns>
        public async Task<List<Session>> GetSessionsByProjectIdOrderedByCodeAsync(
            ProjectId projectId)
        {
            // Sorted ascending by Code in the database and not passed through SortSessionsStable,
            // so status grouping does not apply here.
            return await (await GetDbContextAsync())
                .Sessions.Where(s => s.ProjectId == projectId)
                .OrderBy(s => s.Code)
                .ToListAsync();
        }

        public async Task<List<Session>> GetListAsync()
        {
            // Reads every session row into memory before sorting.
            var sessions = await (await GetDbContextAsync()).Sessions.ToListAsync();
            return SortSessionsStable(sessions);
        }

        public async Task<List<Session>> GetSessionsByProjectIdsAsync(
            IEnumerable<ProjectId> projectIds)
        {
            var dbContext = 
                await GetDbContextAsync();

            // Materialized once so the provider can translate Contains into an IN list. An empty
            // input matches no rows.
            var projectIdList = 
                projectIds.ToList();

            var sessions = await dbContext.Sessions
                .Where(s => projectIdList.Contains(s.ProjectId))
                .ToListAsync();

            return SortSessionsStable(sessions);
        }

        /// <summary>
        /// 根据 项目Id 查询 最大 会话编号
        /// </summary>
        /// <param name="projectId">项目Id</param>
        /// <returns>会话编号</returns>
        public async Task<SessionCode?> GetMaxCodeByProjectIdAsync(
            ProjectId projectId)
        {
            // Descending by Code and taking the first gives the maximum. The nullable projection
            // yields null when the project has no sessions.
            return await (await GetDbContextAsync())
                .Sessions
                .Where(s => s.ProjectId == projectId)
                .OrderByDescending(s => s.Code)
                .Select(s => (SessionCode?)s.Code)
                .FirstOrDefaultAsync();
        }

        // 稳定排序
        // 先对非Todo和Finished的数据按Code降序排序
        // 再对Todo和Finished的数据按LastActiveAt降序排序
        // 然后将两组数据合并返回
        private static List<Session> SortSessionsStable(List<Session> sessions)
        {
            var baseList = sessions
                .OrderBy(s => s.Status == SessionStatus.Todo || s.Status == SessionStatus.Finished)
                .ToList();

            var topList = baseList
                .Where(s => s.Status != SessionStatus.Todo && !(s.Status == SessionStatus.Finished))
                .OrderByDescending(s => s.Code.Value)
                .ToList();

            var bottomList = baseList
                .Where(s => s.Status == SessionStatus.Todo || s.Status == SessionStatus.Finished)
                .OrderByDescending(s => s.LastActiveAt ?? DateTime.MinValue)
                .ToList();

            return topList.Concat(bottomList).ToList();
        }

        public async Task<List<Session>> GetSessionsByDateRangeAsync(DateTime startDate, DateTime endDate)
        {
            var dbContext = await GetDbContextAsync();
            var startUtc = startDate.ToUniversalTime();
            // Extends the upper bound by one day minus one tick, so endDate at midnight includes
            // everything up to the last tick before the next midnight.
            var endUtc = endDate.ToUniversalTime().AddDays(1).AddTicks(-1);

            return await dbContext.Sessions
                .Where(s => s.CreationTime >= startUtc && s.CreationTime <= endUtc)
                .ToListAsync();
        }

        public async Task<bool> UpdateDescriptionAsync(
            SessionId sessionId,
            string description,
            CancellationToken cancellationToken = default)
        {
            var dbContext = 
                await GetDbContextAsync();

            // ExecuteUpdateAsync sends a single UPDATE and returns the affected row count. Tracked
            // Session instances in this context are not refreshed by it.
            var affected = 
                await dbContext.Sessions
                    .Where(s => s.Id == sessionId)
                    .ExecuteUpdateAsync(
                        setters => setters
                            .SetProperty(s => s.Description, description),
                        cancellationToken);

            // False means no session has this id.
            return affected > 0;
        }

        public async Task<bool> UpdateTitleAsync(
            SessionId sessionId,
            string title,
            CancellationToken cancellationToken = default)
        {
            var dbContext = 
                await GetDbContextAsync();
            
            // Same direct-update pattern as the description update, applied to Title.
            var affected = 
                await dbContext.Sessions
                    .Where(s => s.Id == sessionId)
                    .ExecuteUpdateAsync(
                        setters => setters
                            .SetProperty(s => s.Title, title),
                        cancellationToken);
            
            return affected > 0;
        }

        public async Task<bool> UpdateProposalNameAsync(
            SessionId sessionId,
            string proposalName,
            CancellationToken cancellationToken = default)
        {
            var dbContext = 
                await GetDbContextAsync();
            
            // Same direct-update pattern, applied to ProposalName. The result is false when no row
            // matched.
            var affected = 
                await dbContext.Sessions
                    .Where(s => s.Id == sessionId)
                    .ExecuteUpdateAsync(
                        setters => setters
                            .SetProperty(s => s.ProposalName, proposalName),
                        cancellationToken);
            
            return affected > 0;
        }
    }

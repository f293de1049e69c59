namespace CalsaBex.DomainServices
{
    /// <summary>
    /// 数据库清理服务接口
    /// </summary>
    public interface IDatabaseCleanupService
    {
        /// <summary>
        /// 删除已归档的会话及其相关数据
        /// </summary>
        /// <param name="cancellationToken">取消令牌</param>
        /// <returns>删除的会话数量</returns>
        Task<int> DeleteArchivedSessionsAsync(CancellationToken cancellationToken = default);
        
        /// <summary>
        /// 执行数据库压缩操作
        /// </summary>
        /// <param name="cancellationToken">取消令牌</param>
        /// <returns>异步任务</returns>
        Task VacuumDatabaseAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// 删除当前关系数据库中的全部业务数据
        /// </summary>
        /// <param name="cancellationToken">取消令牌</param>
        /// <returns>删除的业务数据总数</returns>
        Task<int> DeleteAllRelationalDataAsync(CancellationToken cancellationToken = default);
    }
}

namespace CalsaBex.DomainServices
{
    /// <summary>
    /// 数据库统计服务接口
    /// </summary>
    public interface IDatabaseStatisticsService
    {
        /// <summary>
        /// 获取数据库大小（字节）
        /// </summary>
        /// <param name="cancellationToken">取消令牌</param>
        /// <returns>数据库大小（字节）</returns>
        Task<long> GetDatabaseSizeAsync(CancellationToken cancellationToken = default);
        
        /// <summary>
        /// 获取归档会话数量
        /// </summary>
        /// <param name="cancellationToken">取消令牌</param>
        /// <returns>归档会话数量</returns>
        Task<int> GetArchivedSessionCountAsync(CancellationToken cancellationToken = default);
        
        /// <summary>
        /// 获取当前数据库提供程序类型
        /// </summary>
        /// <returns>数据库提供程序类型</returns>
        string GetDatabaseProvider();
    }
}

using CalsaBex.Models;
using Volo.Abp.Domain.Repositories;

namespace CalsaBex.DomainServices
{
    /// <summary>
    /// 项目仓储接口
    /// </summary>
    public interface IProjectRepository : IRepository<Project, ProjectId>
    {
        /// <summary>
        /// Returns null when no project has the given identifier.
        /// </summary>
        Task<Project?> GetByIdDirectAsync(ProjectId id, CancellationToken cancellationToken = default);

        /// <summary>
        /// 异步根据路径获取项目
        /// </summary>
        /// <param name="normalizedPath">项目路径</param>
        /// <returns>项目对象，如果不存在则返回 null</returns>
        Task<Project?> GetByNormalizedPathAsync(string normalizedPath);
        
        /// <summary>
        /// 异步根据名称获取项目
        /// </summary>
        /// <param name="normalizedName">项目名称</param>
        /// <returns>项目对象，如果不存在则返回 null</returns>
        Task<Project?> GetByNormalizedNameAsync(string normalizedName);

        /// <summary>
        /// 异步检查归一化路径是否存在
        /// </summary>
        /// <param name="normalizedPath">项目路径</param>
        /// <returns>如果项目路径已存在则返回 true，否则返回 false</returns>
        Task<bool> ExistsWithNormalizedPathAsync(string normalizedPath);

        /// <summary>
        /// 异步检查归一化名称是否存在
        /// </summary>
        /// <param name="normalizedName">项目名称</param>
        /// <returns>如果项目名称已存在则返回 true，否则返回 false</returns>
        Task<bool> ExistsWithNormalizedNameAsync(string normalizedName);
        
        /// <summary>
        /// 异步获取项目列表
        /// </summary>
        Task<List<Project>> GetListAsync();

        /// <summary>
        /// 异步根据ID获取项目及其关联的会话
        /// </summary>
        /// <param name="id">项目ID</param>
        /// <returns>项目对象（包含会话）</returns>
        Task<Project?> GetWithDetailsAsync(ProjectId id);
    }
}

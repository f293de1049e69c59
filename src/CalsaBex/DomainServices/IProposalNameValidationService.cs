using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Services;
using CalsaBex.Models;

namespace CalsaBex.DomainServices
{
    /// <summary>
    /// 提案名称验证服务接口
    /// </summary>
    public interface IProposalNameValidationService : IDomainService, ITransientDependency
    {
        /// <summary>
        /// 验证提案名称是否可用
        /// </summary>
        /// <param name="projectPath">项目路径</param>
        /// <param name="proposalName">要验证的提案名称</param>
        /// <param name="currentSessionId">当前会话ID（用于排除自身）</param>
        /// <returns>验证结果</returns>
        Task<ProposalNameValidationResult> ValidateNameAsync(string projectPath, string proposalName, Guid? currentSessionId = null);

        /// <summary>
        /// 验证指定项目下的提案名称是否可用
        /// </summary>
        /// <param name="projectId">项目ID</param>
        /// <param name="proposalName">要验证的提案名称</param>
        /// <param name="currentSessionId">当前会话ID（用于排除自身）</param>
        /// <returns>验证结果</returns>
        Task<ProposalNameValidationResult> ValidateNameForSessionAsync(ProjectId projectId, string proposalName, SessionId? currentSessionId = null);

        /// <summary>
        /// 检查文件系统中是否已存在相同名称的提案或变更目录
        /// </summary>
        /// <param name="projectPath">项目路径</param>
        /// <param name="proposalName">提案名称</param>
        /// <returns>如果名称在文件系统中唯一返回true，否则返回false</returns>
        Task<bool> IsNameUniqueInFileSystemAsync(string projectPath, string proposalName);

        /// <summary>
        /// 检查数据库中是否已存在相同名称的会话
        /// </summary>
        /// <param name="projectId">项目ID</param>
        /// <param name="proposalName">提案名称</param>
        /// <param name="currentSessionId">当前会话ID（用于排除自身）</param>
        /// <returns>如果名称在数据库中唯一返回true，否则返回false</returns>
        Task<bool> IsNameUniqueInDatabaseAsync(ProjectId projectId, string proposalName, SessionId? currentSessionId = null);

        /// <summary>
        /// 验证提案名称格式是否正确
        /// </summary>
        /// <param name="proposalName">提案名称</param>
        /// <returns>格式验证结果</returns>
        ProposalNameValidationResult ValidateNameFormat(string proposalName);
    }
}

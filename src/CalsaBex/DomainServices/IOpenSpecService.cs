using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Services;
using CalsaBex.Models;

namespace CalsaBex.DomainServices
{
    /// <summary>
    /// OpenSpec 文件访问服务。
    /// </summary>
    public interface IOpenSpecService : IDomainService, ITransientDependency
    {
        /// <summary>
        /// 读取 OpenSpec 文件的文本内容。
        /// </summary>
        /// <param name="projectPath">项目根路径</param>
        /// <param name="relativePath">相对路径</param>
        /// <returns>文件内容</returns>
        Task<string> ReadFileContentAsync(string projectPath, string relativePath);

        /// <summary>
        /// 获取目录下的文件列表
        /// </summary>
        /// <param name="projectPath">项目根路径</param>
        /// <param name="relativePath">相对目录路径</param>
        /// <returns>文件列表（相对路径）</returns>
        Task<List<string>> GetFilesInDirectoryAsync(string projectPath, string relativePath);

        /// <summary>
        /// 获取 archive 目录下的文件列表
        /// </summary>
        /// <param name="projectPath">项目根路径</param>
        /// <param name="proposalName">提案名称</param>
        /// <returns>文件列表（相对路径）</returns>
        Task<List<string>> GetArchivedFilesAsync(string projectPath, string proposalName);

        /// <summary>
        /// 删除文件
        /// </summary>
        /// <param name="projectPath">项目根路径</param>
        /// <param name="relativePath">相对文件路径</param>
        Task DeleteFileAsync(string projectPath, string relativePath);

        /// <summary>
        /// 删除目录
        /// </summary>
        /// <param name="projectPath">项目根路径</param>
        /// <param name="relativePath">相对目录路径</param>
        Task DeleteDirectoryAsync(string projectPath, string relativePath);

        /// <summary>
        /// 列出 openspec/changes 下的变更目录。
        /// </summary>
        Task<List<string>> ListChangeDirectoriesAsync(string projectPath);

        /// <summary>
        /// 读取变更目录的概要信息。
        /// </summary>
        Task<OpenSpecChangeSummary> ReadChangeSummaryAsync(string projectPath, string changeName);

        /// <summary>
        /// 读取变更目录下任意文件的原始文本。
        /// </summary>
        Task<string> ReadChangeFileAsync(string projectPath, string changeName, string relativeFilePath);
    }
}

using CalsaBex.Models;

namespace CalsaBex.DomainServices
{
    /// <summary>
    /// 领域层 OpenSpec 文件读取服务。
    /// </summary>
    public interface IOpenSpecFileService
    {
        /// <summary>
        /// 异步获取所有 OpenSpec 文件信息
        /// </summary>
        Task<OpenSpecFilesInfo> GetOpenSpecFilesInfoAsync(string projectPath, string proposalName);

        /// <summary>
        /// 基于文件内容求解任务进度摘要
        /// </summary>
        OpenSpecTaskProgress GetTaskProgressSummary(string relativePath, string content);

        /// <summary>
        /// 获取 proposal 的任务进度
        /// </summary>
        Task<OpenSpecTaskProgress> GetProposalTasksProgressAsync(string projectPath, string proposalName);

        /// <summary>
        /// 获取 change 的任务进度
        /// </summary>
        Task<OpenSpecTaskProgress> GetChangeTasksProgressAsync(string projectPath, string changeName);

        /// <summary>
        /// 删除 proposal 目录下的所有文件
        /// </summary>
        Task DeleteProposalFilesAsync(string projectPath, string proposalName);
    }
}

using System.ComponentModel.DataAnnotations;

namespace CalsaBex.Web.Controllers
{
    /// <summary>
    /// 创建 Session 请求
    /// </summary>
    public class CreateSessionRequest
    {
        /// <summary>
        /// 会话标题
        /// </summary>
        [Required]
        public string Title { get; set; } = string.Empty;

        /// <summary>
        /// 客户诉求
        /// </summary>
        public string? ChiefComplaint { get; set; }

        /// <summary>
        /// 原始客户诉求
        /// </summary>
        public string? OriginalChiefComplaint { get; set; }

        /// <summary>
        /// 草稿图片引用列表
        /// </summary>
        public List<CalsaBex.Application.DTOs.SessionMessageImageRefDto>? DraftImageRefs { get; set; }

        /// <summary>
        /// Session类型
        /// </summary>
        public string? Type { get; set; }

        /// <summary>
        /// 是否默认标题
        /// </summary>
        public bool IsDefaultTitle { get; set; }

        /// <summary>
        /// 关联的 Project ID
        /// </summary>
        [Required]
        public Guid ProjectId { get; set; }

        /// <summary>
        /// 是否启用独立工作空间
        /// </summary>
        public bool EnableIndependentWorkspace { get; set; }

        /// <summary>
        /// 基础分支名
        /// </summary>
        public string? BaseBranch { get; set; }

        /// <summary>
        /// 目标仓库列表（多仓库支持）
        /// </summary>
        public List<CalsaBex.Models.TargetRepositoryDto>? TargetRepositories { get; set; }

        /// <summary>
        /// 目标 Project 列表
        /// </summary>
        public List<CalsaBex.Models.TargetProjectReferenceDto>? TargetProjects { get; set; }

        /// <summary>
        /// 路径引用列表
        /// </summary>
        public List<CalsaBex.Application.Contracts.Dto.PathReferenceDto>? PathReferences { get; set; }
    }
}

using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace CalsaBex.Application.Contracts.Dto
{
    /// <summary>
    /// 创建或更新 Hero Secondary Profession 的请求 DTO
    /// </summary>
    public class CreateHeroSecondaryProfessionDto
    {
        /// <summary>
        /// Secondary Profession ID。为空或省略时由业务层自动生成。
        /// </summary>
        [StringLength(200)]
        public string? Id { get; set; }
        
        /// <summary>
        /// 所属 Primary Profession ID
        /// </summary>
        [Required]
        [StringLength(200)]
        public string PrimaryProfessionId { get; set; } = string.Empty;

        /// <summary>
        /// 前端使用的策略名，例如 md、img、ppt
        /// </summary>
        [Required]
        [StringLength(200)]
        public string Name { get; set; } = string.Empty;

        /// <summary>
        /// 页面展示用的逻辑分组名
        /// </summary>
        [StringLength(100)]
        public string? Family { get; set; }

        /// <summary>
        /// 说明这条策略子类的用途
        /// </summary>
        [StringLength(1000)]
        public string? Summary { get; set; }

        /// <summary>
        /// 小图标名称
        /// </summary>
        [StringLength(200)]
        public string? Icon { get; set; }

        /// <summary>
        /// 来源标签
        /// </summary>
        [StringLength(200)]
        public string? SourceLabel { get; set; }

        /// <summary>
        /// 前端排序值
        /// </summary>
        public int? SortOrder { get; set; }

        /// <summary>
        /// 是否支持 image 参数
        /// </summary>
        public bool SupportsImage { get; set; }

        /// <summary>
        /// 固定的引擎默认参数
        /// </summary>
        public Dictionary<string, string> DefaultParameters { get; set; } = new(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// 前端展示用的参数限制
        /// </summary>
        public List<HeroSecondaryProfessionFieldConstraintDto> FieldConstraints { get; set; } = new();
    }
}

using System;
using System.Collections.Generic;
using CalsaBex.Models;

namespace CalsaBex.Application.Contracts.Dto
{
    /// <summary>
    /// Primary Profession 设置 DTO
    /// </summary>
    public class HeroPrimaryProfessionSettingDto
    {
        /// <summary>
        /// 类型 ID
        /// </summary>
        public string Id { get; set; } = string.Empty;

        /// <summary>
        /// 显示名称
        /// </summary>
        public string Name { get; set; } = string.Empty;

        /// <summary>
        /// 逻辑族群
        /// </summary>
        public string Family { get; set; } = string.Empty;

        /// <summary>
        /// 简述
        /// </summary>
        public string? Summary { get; set; }

        /// <summary>
        /// 默认使用的图标名
        /// </summary>
        public string? Icon { get; set; }

        /// <summary>
        /// AI 提供商类型
        /// </summary>
        public AIProviderType ProviderType { get; set; }

        /// <summary>
        /// 配置来源标签
        /// </summary>
        public string SourceLabel { get; set; } = string.Empty;

        /// <summary>
        /// 前端排序值
        /// </summary>
        public int SortOrder { get; set; }

        /// <summary>
        /// 是否所有人不可用（即所有用户访问此 Profession 时均不可使用，如 beta 功能）
        /// </summary>
        public bool IsBeta { get; set; } = false;

        /// <summary>
        /// 单页固定的默认参数
        /// </summary>
        public Dictionary<string, string> DefaultParameters { get; set; } = new(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// 类型是否只读（不允许修改）
        /// </summary>
        public bool IsReadOnly { get; set; } = true;

        /// <summary>
        /// 是否启用，若为 false，则此 primary Profession 虽存在于元数据候选集中，但因解密失败或关键字段缺失等原因不可用
        /// </summary>
        public bool IsEnabled { get; set; } = true;

        /// <summary>
        /// CLI 工具是否可用（用于执行器同步CLI状态）
        /// </summary>
        public bool IsCliAvailable { get; set; }

        /// <summary>
        /// CLI 版本映射（OS/arch -> version）
        /// </summary>
        public string? CliVersion { get; set; }
    }
}

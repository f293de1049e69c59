using System;
using System.Text.Json;

namespace CalsaBex.Application.Contracts.Dto
{
    /// <summary>
    /// Hero History Event 数据传输对象
    /// </summary>
    public class HeroHistoryEventDto
    {
        /// <summary>
        /// 事件 ID
        /// </summary>
        public string Id { get; set; } = string.Empty;

        /// <summary>
        /// 英雄 ID
        /// </summary>
        public string HeroId { get; set; } = string.Empty;

        /// <summary>
        /// 发生时间
        /// </summary>
        public DateTime OccurredAtUtc { get; set; }

        /// <summary>
        /// 事件类型
        /// </summary>
        public string EventType { get; set; } = string.Empty;

        /// <summary>
        /// 来源分类
        /// </summary>
        public string SourceCategory { get; set; } = string.Empty;

        /// <summary>
        /// 来源 ID
        /// </summary>
        public string? SourceId { get; set; }

        /// <summary>
        /// 事件摘要
        /// </summary>
        public string Summary { get; set; } = string.Empty;

        /// <summary>
        /// 状态
        /// </summary>
        public string? Status { get; set; }

        /// <summary>
        /// 经验值变化
        /// </summary>
        public long? ExperienceDelta { get; set; }

        /// <summary>
        /// 日胜利检查升级前等级
        /// </summary>
        public int? LevelBefore { get; set; }

        /// <summary>
        /// 日胜利检查升级后等级
        /// </summary>
        public int? LevelAfter { get; set; }

        /// <summary>
        /// 事件载荷
        /// </summary>
        public JsonElement? Payload { get; set; }
    }
}

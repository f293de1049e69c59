namespace CalsaBex.Application.Contracts.Dto
{
    /// <summary>
    /// Hero Game Scene 休息英雄卡片 DTO
    /// </summary>
    public class HeroGameSceneRestHeroDto
    {
        /// <summary>
        /// 英雄 ID
        /// </summary>
        public string HeroId { get; set; } = string.Empty;

        /// <summary>
        /// 英雄名称
        /// </summary>
        public string HeroName { get; set; } = string.Empty;

        /// <summary>
        /// 英雄图标（base64 数据）
        /// </summary>
        public string? HeroIcon { get; set; }

        /// <summary>
        /// 执行器类型
        /// </summary>
        public string ExecutorType { get; set; } = string.Empty;
        /// <summary>
        /// 当前状态
        /// </summary>
        public string Status { get; set; } = "standby";
        /// <summary>
        /// 展示档位
        /// </summary>
        public string Grade { get; set; } = "standby";
        /// <summary>
        /// 当前等级
        /// </summary>
        public int CurrentLevel { get; set; }
        /// <summary>
        /// 累计经验值
        /// </summary>
        public long TotalExperience { get; set; }
        /// <summary>
        /// 当前等级起点经验值
        /// </summary>
        public long CurrentLevelStartExperience { get; set; }
        /// <summary>
        /// 下一等级所需经验值
        /// </summary>
        public long NextLevelExperience { get; set; }
        /// <summary>
        /// 当前等级经验进度百分比
        /// </summary>
        public double ExperienceProgressPercent { get; set; }
        /// <summary>
        /// 距离下一等级剩余经验值
        /// </summary>
        public long RemainingExperienceToNextLevel { get; set; }
        /// <summary>
        /// 最近摘要
        /// </summary>
        public string? LastSummary { get; set; }
        /// <summary>
        /// 最近可见事件
        /// </summary>
        public HeroRealtimeDashboardLatestEventDto? LatestVisibleEvent { get; set; }
    }
}

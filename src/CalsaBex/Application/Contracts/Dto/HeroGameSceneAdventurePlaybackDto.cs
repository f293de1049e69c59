using System;
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto
{
    /// <summary>
    /// Hero Game Scene 冒险播放 DTO
    /// </summary>
    public class HeroGameSceneAdventurePlaybackDto
    {
        /// <summary>
        /// 采集运行ID
        /// </summary>
        public string RunId { get; set; } = string.Empty;
        /// <summary>
        /// 来源插件ID，展示层据此渲染插件图标角标
        /// </summary>
        public string? PluginId { get; set; }
        /// <summary>
        /// 剧本ID，和 pluginId 共同定位冒险视觉资产
        /// </summary>
        public string? SceneId { get; set; }
        /// <summary>
        /// 场景标题key，插件层返回时使用；C# 展示层翻译
        /// </summary>
        public string? SceneTitleKey { get; set; }
        /// <summary>
        /// 场景标题
        /// </summary>
        public string SceneTitle { get; set; } = string.Empty;
        /// <summary>
        /// 场景摘要
        /// </summary>
        public string SceneSummary { get; set; } = string.Empty;
        /// <summary>
        /// 场景摘要key
        /// </summary>
        public string? SceneSummaryKey { get; set; }
        /// <summary>
        /// 场景参数，用于翻译占位符（如 {Xp}, {Tries}, {Solution}）
        /// </summary>
        public Dictionary<string, string>? SceneTextArgs { get; set; }
        /// <summary>
        /// 当前步骤索引
        /// </summary>
        public int CurrentStepIndex { get; set; }
        /// <summary>
        /// 总步数
        /// </summary>
        public int TotalSteps { get; set; }
        /// <summary>
        /// 当前步骤计划发布时间
        /// </summary>
        public DateTime? CurrentStepScheduledAtUtc { get; set; }
        /// <summary>
        /// 当前步骤标题（已翻译）
        /// </summary>
        public string? CurrentStepTitle { get; set; }
        /// <summary>
        /// 当前步骤摘要
        /// </summary>
        public string? CurrentStepSummary { get; set; }
        /// <summary>
        /// 当前步骤标题key
        /// </summary>
        public string? CurrentStepTitleKey { get; set; }
        /// <summary>
        /// 当前步骤摘要key
        /// </summary>
        public string? CurrentStepSummaryKey { get; set; }
        /// <summary>
        /// 当前步骤剧情情形ID，用于 chat RadiusOps 视觉资产 lookup
        /// </summary>
        public string? CurrentStepSituationId { get; set; }
        /// <summary>
        /// 当前步骤参数
        /// </summary>
        public Dictionary<string, string>? CurrentStepTextArgs { get; set; }
        /// <summary>
        /// 当前步骤事件类型
        /// </summary>
        public string? CurrentStepEventType { get; set; }
        /// <summary>
        /// 结果揭示时间
        /// </summary>
        public DateTime? ResultRevealAtUtc { get; set; }
    }
}

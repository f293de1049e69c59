using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto
{
    /// <summary>
    /// Hero History Query Result 数据传输对象
    /// </summary>
    public class HeroHistoryQueryResultDto
    {
        /// <summary>
        /// 事件项列表
        /// </summary>
        public List<HeroHistoryEventDto> Items { get; set; } = new();

        /// <summary>
        /// 下一页游标
        /// </summary>
        public string? NextCursor { get; set; }
    }
}

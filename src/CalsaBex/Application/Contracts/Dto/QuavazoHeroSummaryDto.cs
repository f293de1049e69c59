/*
 * Summary of one hero: current balance, net change, an optional last-update time in UTC and a
 * history flag.
 */
using System;

namespace CalsaBex.Application.Contracts.Dto
{
    public class QuavazoHeroSummaryDto
    {
        public string HeroId { get; set; } = string.Empty;
        public string HeroName { get; set; } = string.Empty;
        public string? HeroIcon { get; set; }
        public long CurrentBalance { get; set; }
        public long NetChange { get; set; }
        /// <summary>
        /// Null when no update time is set; HasHistory is a separate flag and is not derived from
        /// this value.
        /// </summary>
        public DateTime? LastUpdatedAtUtc { get; set; }
        public bool HasHistory { get; set; }
    }
}

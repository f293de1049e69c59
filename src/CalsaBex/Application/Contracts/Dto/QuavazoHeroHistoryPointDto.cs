/*
 * One point in a hero's balance history, keyed by a minute bucket in UTC.
 */
using System;

namespace CalsaBex.Application.Contracts.Dto
{
    public class QuavazoHeroHistoryPointDto
    {
        public DateTime BucketMinuteUtc { get; set; }
        public long Balance { get; set; }
        public bool IsFilled { get; set; }
    }
}

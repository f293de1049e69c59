/*
 * Declares a Guid-keyed Orleans grain that raises a hero round's experience for a player and
 * returns a serializable result with ids, stored experience and a UTC timestamp.
 */
using System;
using Orleans;
using Orleans.Concurrency;
using CalsaBex.Models.ValueObjects;
using System.Threading.Tasks;

namespace CalsaBex.Orleans
{
    [Alias("RewardReceiver")]
    public interface IHeroGameRewardReceiver : Orleans.IGrainWithGuidKey
    {
        Task<HeroGameRewardResult> IncreaseHeroRoundExperienceAsync(HeroRound round, int experienceM, string playerId);
    }

    [GenerateSerializer]
    public sealed class HeroGameRewardResult
    {
        /// <summary>
        /// Orleans serialization identifies each property by its Id number, so these numbers must
        /// stay unchanged and unique.
        /// </summary>
        [Id(0)]
        public string ProbeId { get; set; } = string.Empty;

        [Id(1)]
        public string HeroId { get; set; } = string.Empty;

        [Id(2)]
        public long StoredExperienceM { get; set; }

        [Id(3)]
        public DateTime OccurredAtUtc { get; set; } = DateTime.UtcNow;
    }
}

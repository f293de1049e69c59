/*
 * Extends the generic hero round grain for this game with a forced-close call and a settlement
 * call, which exchange Orleans-serialized request and result types keyed by round id.
 */
using System;
using Orleans;
using Orleans.Concurrency;
using CalsaBex.Models.ValueObjects;
using System.Threading.Tasks;

namespace CalsaBex.Orleans
{
    /// <summary>
    /// 하기파워 게임 Grain Interface
    /// </summary>
    public interface IQuavazoRoundGrain : IHeroGameRoundGrain<QuavazoBettingActionResult>
    {
        Task ForceCloseByTimerAsync();

        Task<QuavazoRoundSettlementResult> SettleRoundResultAsync(QuavazoRoundSettlementRequest request);
    }

    [GenerateSerializer]
    public sealed class QuavazoRoundSettlementRequest
    {
        [Id(0)]
        public string RoundId { get; set; } = string.Empty;

        [Id(1)]
        public DateTime OccurredAtUtc { get; set; } = DateTime.UtcNow;

        /// <summary>
        /// A caller that does not set this gets a single draw.
        /// </summary>
        [Id(2)]
        public int RequestedDrawCount { get; set; } = 1;

        [Id(3)]
        public long ConsumedPowerPerDrawM { get; set; }
    }

    [GenerateSerializer]
    public sealed class QuavazoRoundSettlementResult
    {
        /// <summary>
        /// Nullable, so a settlement result may arrive without any settlement attached.
        /// </summary>
        [Id(0)]
        public QuavazoRoundSettlement? Settlement { get; set; }
    }
}

/*
 * Carries reward grants, connection presence reports and pending statistics snapshots between
 * Orleans components as serializable data with no behaviour. Each Id number fixes a member's
 * serialized identity, so changing one breaks reading data written with the old numbering.
 */
using System;
using Orleans;

namespace CalsaBex.Orleans
{
    [GenerateSerializer]
    public sealed class QuavazoRewardGrantRequest
    {
        [Id(0)]
        public string RewardId { get; set; } = string.Empty;

        [Id(1)]
        public long Amount { get; set; }

        [Id(2)]
        public DateTime OccurredAtUtc { get; set; }

        [Id(3)]
        public string SourceCategory { get; set; } = string.Empty;
    }

    [GenerateSerializer]
    public sealed class QuavazoPresenceReportRequest
    {
        [Id(0)]
        public string UserId { get; set; } = string.Empty;

        [Id(1)]
        public string ConnectionId { get; set; } = string.Empty;

        [Id(2)]
        public DateTime ReportedAtUtc { get; set; }

        /// <summary>
        /// Nullable so an unknown last activity stays distinct from a real timestamp.
        /// </summary>
        [Id(3)]
        public DateTime? LastActivityAtUtc { get; set; }

        [Id(4)]
        public string VisibilityState { get; set; } = string.Empty;

        /// <summary>
        /// Null means not reported, which is distinct from offline.
        /// </summary>
        [Id(5)]
        public bool? IsBrowserOnline { get; set; }
    }

    [GenerateSerializer]
    public sealed class QuavazoPendingStatisticsSnapshot
    {
        /// <summary>
        /// May be null; check before use.
        /// </summary>
        [Id(0)]
        public QuavazoSnapshot? Snapshot { get; set; }

        [Id(1)]
        public DateTime OccurredAtUtc { get; set; }

        [Id(2)]
        public string SourceCategory { get; set; } = string.Empty;

        [Id(3)]
        public bool IsDirty { get; set; }
    }
}

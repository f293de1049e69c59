using System;
using Volo.Abp.Domain.Entities;

namespace CalsaBex.DomainServices
{
    /// <summary>
    /// Hero history batch record result</summary>
    [global::Orleans.GenerateSerializer]
    public partial class HeroHistoryBatchRecordResult
    {
        /// <summary>
        /// Requested count</summary>
        [global::Orleans.Id(0)]
        public int RequestedCount { get; set; }

        /// <summary>
        /// Inserted count</summary>
        [global::Orleans.Id(1)]
        public int InsertedCount { get; set; }

        /// <summary>
        /// Duplicate count</summary>
        [global::Orleans.Id(2)]
        public int DuplicateCount { get; set; }
    }

    /// <summary>
    /// Hero history event write model</summary>
    [global::Orleans.GenerateSerializer]
    public partial class HeroHistoryEventWriteModel
    {
        /// <summary>
        /// Hero identifier</summary>
        [global::Orleans.Id(0)]
        public string HeroId { get; set; }

        /// <summary>
        /// Event type</summary>
        [global::Orleans.Id(1)]
        public HeroHistoryEventType EventType { get; set; }

        /// <summary>
        /// Occurred at UTC</summary>
        [global::Orleans.Id(2)]
        public DateTime OccurredAtUtc { get; set; }

        /// <summary>
        /// Source category</summary>
        [global::Orleans.Id(3)]
        public string SourceCategory { get; set; }

        /// <summary>
        /// Source identifier</summary>
        [global::Orleans.Id(4)]
        public string SourceId { get; set; }

        /// <summary>
        /// Summary</summary>
        [global::Orleans.Id(5)]
        public string Summary { get; set; }

        /// <summary>
        /// Status</summary>
        [global::Orleans.Id(6)]
        public string Status { get; set; }

        /// <summary>
        /// Experience delta</summary>
        [global::Orleans.Id(7)]
        public long? ExperienceDelta { get; set; }

        /// <summary>
        /// Level before</summary>
        [global::Orleans.Id(8)]
        public int? LevelBefore { get; set; }

        /// <summary>
        /// Level after</summary>
        [global::Orleans.Id(9)]
        public int? LevelAfter { get; set; }

        /// <summary>
        /// Payload JSON</summary>
        [global::Orleans.Id(10)]
        public string PayloadJson { get; set; }

        /// <summary>
        /// Dedupe key</summary>
        [global::Orleans.Id(11)]
        public string DedupeKey { get; set; }
    }
}

/*
 * Describes a statistics range: UTC start and end, bucket size in minutes, and flags for filled
 * gaps and recorded history.
 */
namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class QuavazoStatisticsMetadataDto
{
    [Id(0)] public DateTime RangeStartUtc { get; set; }
    [Id(1)] public DateTime RangeEndUtc { get; set; }
    [Id(2)] public int BucketMinutes { get; set; }
    [Id(3)] public bool HasFilledGaps { get; set; }
    [Id(4)] public bool HasRecordedHistory { get; set; }
}

/*
 * Carries a serializable summary of Quavazo balances as long integers, with the net change and a
 * nullable time of the last update.
 */
namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class QuavazoStatisticsSummaryDto
{
    /// <summary>
    /// Each Id number is the property's identity in the Orleans serialized form, so renumbering or
    /// reusing one breaks anything serialized under the old numbers.
    /// </summary>
    [Id(0)] public long CurrentPublicBalance { get; set; }
    [Id(1)] public long CurrentTotalBalance { get; set; }
    [Id(2)] public long CurrentAccumulatedTotalBalance { get; set; }
    [Id(3)] public long NetChange { get; set; }
    [Id(4)] public DateTime? LastUpdatedAtUtc { get; set; }
}

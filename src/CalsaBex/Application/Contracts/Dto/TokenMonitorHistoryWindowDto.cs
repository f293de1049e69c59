/*
 * Stores a provider window flattened together with its provider's plan label and status, so each
 * row stands alone without a parent provider object.
 */
namespace CalsaBex.Application.Contracts.Dto;

/// <summary>
/// One provider limit window within a history sample.
/// </summary>
public class TokenMonitorHistoryWindowDto
{
    public string Provider { get; set; } = string.Empty;
    public string? PlanLabel { get; set; }
    public string ProviderStatus { get; set; } = string.Empty;
    public string Kind { get; set; } = string.Empty;
    public string? Label { get; set; }
    public int? WindowMinutes { get; set; }
    /// <summary>
    /// UsedPercent and RemainingPercent are stored independently, and nothing here derives one from
    /// the other, e.g. 30 used need not come with 70 remaining.
    /// </summary>
    public double? UsedPercent { get; set; }
    public double? RemainingPercent { get; set; }
    public DateTimeOffset? ResetsAtUtc { get; set; }
    public DateTimeOffset? SourceUpdatedAtUtc { get; set; }
}

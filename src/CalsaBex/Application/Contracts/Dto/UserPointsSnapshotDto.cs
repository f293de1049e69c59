/*
 * Holds one user's point balance and rules version, with an update time that may be null.
 */
using System;

namespace CalsaBex.Application.Contracts.Dto;

public class UserPointsSnapshotDto
{
    public string UserId { get; set; } = string.Empty;
    public string RulesVersion { get; set; } = string.Empty;
    public long Balance { get; set; }
    public DateTime? UpdatedAtUtc { get; set; }
}

/*
 * Describes reset credits: an optional available count, the next expiry time, and the list of all
 * expiry times.
 */
using System;
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class TokenMonitorResetCreditsDto
{
    [Id(0)] public int? AvailableCount { get; set; }
    [Id(1)] public DateTimeOffset? NextExpiresAtUtc { get; set; }
    [Id(2)] public List<DateTimeOffset> ExpirationsUtc { get; set; } = [];
}

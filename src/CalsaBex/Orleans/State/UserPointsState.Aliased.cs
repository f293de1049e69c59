/*
 * Serializable point balance for one user, which defaults to a fixed global single-user id and
 * rules version "v1".
 */
using System;
using System.Collections.Generic;
using Orleans;

namespace CalsaBex.Orleans.State;

[GenerateSerializer]
[Alias("PCode.Orleans.State.UserPointsState")]
public sealed class UserPointsState
{
    [Id(0)]
    public string UserId { get; set; } = "__global_single_user__";

    [Id(1)]
    public long Balance { get; set; }

    [Id(2)]
    public string RulesVersion { get; set; } = "v1";

    [Id(3)]
    public DateTime? UpdatedAtUtc { get; set; }

    /// <summary>
    /// Keys compare case-insensitively, so source keys that differ only in case are one entry.
    /// </summary>
    [Id(4)]
    public HashSet<string> ProcessedSourceKeys { get; set; } = new(StringComparer.OrdinalIgnoreCase);
}

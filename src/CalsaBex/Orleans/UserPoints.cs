/*
 * Orleans-serialized types for a user point balance: a snapshot, a single grant, a batch of grants
 * and a batch result. All four default UserId to the same single-user literal and RulesVersion to
 * v1. The batch result reports applied points and separate counts of applied and duplicate grants
 * alongside the balance.
 */
using Orleans;

namespace CalsaBex.Orleans;

[GenerateSerializer]
[Alias("PCode.Orleans.UserPointsSnapshot")]
public sealed class UserPointsSnapshot
{
    /// <summary>
    /// Defaults to the same single-user key as QuavazoPresenceScope.GlobalViewerId; the two must
    /// stay equal.
    /// </summary>
    [Id(0)]
    public string UserId { get; set; } = "__global_single_user__";

    [Id(1)]
    public long Balance { get; set; }

    [Id(2)]
    public string RulesVersion { get; set; } = "v1";

    [Id(3)]
    public DateTime? UpdatedAtUtc { get; set; }
}

[GenerateSerializer]
[Alias("PCode.Orleans.UserPointsGrantRequest")]
public sealed class UserPointsGrantRequest
{
    [Id(0)]
    public string UserId { get; set; } = "__global_single_user__";

    /// <summary>
    /// Starts as an empty string when the caller does not set one.
    /// </summary>
    [Id(1)]
    public string IdempotencyKey { get; set; } = string.Empty;

    [Id(2)]
    public long Amount { get; set; }

    [Id(3)]
    public string SourceCategory { get; set; } = string.Empty;

    [Id(4)]
    public string SourceKind { get; set; } = string.Empty;

    [Id(5)]
    public string RulesVersion { get; set; } = "v1";

    /// <summary>
    /// Non-nullable, so an unset value is DateTime.MinValue; the UpdatedAtUtc fields are nullable
    /// instead.
    /// </summary>
    [Id(6)]
    public DateTime OccurredAtUtc { get; set; }
}

[GenerateSerializer]
[Alias("PCode.Orleans.UserPointsBatchRequest")]
public sealed class UserPointsBatchRequest
{
    [Id(0)]
    public string UserId { get; set; } = "__global_single_user__";

    /// <summary>
    /// Starts as an empty list, so an unset batch holds zero grants.
    /// </summary>
    [Id(1)]
    public List<UserPointsGrantRequest> Grants { get; set; } = [];
}

[GenerateSerializer]
[Alias("PCode.Orleans.UserPointsBatchResult")]
public sealed class UserPointsBatchResult
{
    [Id(0)]
    public string UserId { get; set; } = "__global_single_user__";

    [Id(1)]
    public long Balance { get; set; }

    [Id(2)]
    public long AppliedPoints { get; set; }

    [Id(3)]
    public int AppliedGrantCount { get; set; }

    [Id(4)]
    public int DuplicateGrantCount { get; set; }

    [Id(5)]
    public string RulesVersion { get; set; } = "v1";

    [Id(6)]
    public DateTime? UpdatedAtUtc { get; set; }
}

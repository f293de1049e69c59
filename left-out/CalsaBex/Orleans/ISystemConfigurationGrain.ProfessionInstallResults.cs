using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Orleans;
using Orleans.Concurrency;
using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Orleans;

/// <summary>
/// Grain holding system configuration state.
/// </summary>
public interface ISystemConfigurationGrain : IGrainWithStringKey
{
    /// <summary>
    /// Returns the latest startup-install snapshot keyed by primary profession id.
    /// </summary>
    [AlwaysInterleave]
    Task<IReadOnlyDictionary<string, PrimaryProfessionInstallResultSnapshot>> GetPrimaryProfessionInstallResultsAsync();

    /// <summary>
    /// Stores the latest startup-install snapshot for a profession.
    /// </summary>
    Task SetPrimaryProfessionInstallResultAsync(string professionId, PrimaryProfessionInstallResultSnapshot snapshot);
}

/// <summary>
/// Orleans serializer contract; the alias, not the CLR type name, identifies this type on the wire,
/// so renaming or moving the class is safe only while the alias stays.
/// </summary>
[GenerateSerializer]
[Alias("CalsaBex.Orleans.PrimaryProfessionInstallResultSnapshot")]
public class PrimaryProfessionInstallResultSnapshot
{
    /// <summary>
    /// Field ids are the wire identity: never renumber or reuse one, or stored and in-flight
    /// snapshots deserialize into the wrong members.
    /// </summary>
    [Id(0)]
    public string ProfessionId { get; set; } = string.Empty;

    [Id(1)]
    public HeroPrimaryProfessionInstallStatus Status { get; set; }

    [Id(2)]
    public string? UserMessage { get; set; }

    [Id(3)]
    public string? DiagnosticMessage { get; set; }

    /// <summary>
    /// Defaults to creation time in UTC, so a caller that never sets it records when the snapshot
    /// was built.
    /// </summary>
    [Id(4)]
    public DateTimeOffset OccurredAt { get; set; } = DateTimeOffset.UtcNow;
}

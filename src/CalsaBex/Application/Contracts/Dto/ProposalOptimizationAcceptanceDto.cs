/*
 * Holds Orleans-serializable contracts for accepting optimization results. These cover score
 * thresholds, per-category integer checks and an acceptance status. The status repeats the three
 * thresholds next to the computed acceptance score, so one status object shows both the score and
 * the bars it was compared with.
 */
using System.Collections.Generic;
using Orleans;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class ProposalOptimizationResultAcceptanceThresholdDto
{
    /// <summary>
    /// The three thresholds are plain decimals, and nothing here enforces their order.
    /// </summary>
    [Id(0)] public decimal WatchScore { get; set; }
    [Id(1)] public decimal CandidateScore { get; set; }
    [Id(2)] public decimal StrongScore { get; set; }
}

[GenerateSerializer]
public class ProposalOptimizationResultAcceptanceCheckDto
{
    [Id(0)] public int Attack { get; set; }
    [Id(1)] public int Health { get; set; }
    [Id(2)] public int DefenseAttemptExcess { get; set; }
    [Id(3)] public int ArrowAttack { get; set; }
    [Id(4)] public int Magic { get; set; }
    [Id(5)] public int Critical { get; set; }
    [Id(6)] public int PotentialExcess { get; set; }
    [Id(7)] public int TotalAttemptExcess { get; set; }
    [Id(8)] public int SelfDestruct { get; set; }
    [Id(9)] public int Crazy { get; set; }
    [Id(10)] public int Skill { get; set; }
    /// <summary>
    /// Names extra check categories beyond the fixed integer fields above.
    /// </summary>
    [Id(11)] public List<string> ExtensionKeys { get; set; } = new();
    /// <summary>
    /// Holds integer values keyed by category name. Nothing here requires its keys to match the
    /// ExtensionKeys list.
    /// </summary>
    [Id(12)] public Dictionary<string, int> ExtensionDeltas { get; set; } = new();
}

[GenerateSerializer]
public class ProposalOptimizationResultAcceptanceStatusDto
{
    [Id(0)] public string Title { get; set; }
    [Id(1)] public bool IsAccepted { get; set; }
    [Id(2)] public decimal AcceptanceScore { get; set; }
    [Id(3)] public decimal StrongScore { get; set; }
    [Id(4)] public decimal CandidateScore { get; set; }
    [Id(5)] public decimal WatchScore { get; set; }
    [Id(6)] public List<string> FailedCategories { get; set; } = new();
    [Id(7)] public List<string> CategoryAssessments { get; set; } = new();
}

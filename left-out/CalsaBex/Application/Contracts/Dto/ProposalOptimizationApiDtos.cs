/*
 * Holds the request and result contracts for validating a proposal optimization governance bundle.
 * Both are marked for Orleans serialization, so they can be passed between grains or clients. A
 * request carries the bundle, its final JSON and scenario settings. A result reports the
 * acceptance outcome, run identifiers, trust categories, candidate persistence and diagnostics.
 */
using System.Collections.Generic;
using CalsaBex.Models;
using Orleans;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class ProposalOptimizationBundleValidationRequestDto
{
    /// <summary>
    /// Each Id number is this property's identity in the Orleans serialized form, so renumbering or
    /// reusing one breaks compatibility with data already serialized.
    /// </summary>
    [Id(0)] public ProposalOptimizationResultGovernanceBundleDto Bundle { get; set; }
    [Id(1)] public string FinalJson { get; set; }
    /// <summary>
    /// A caller that leaves this unset gets siege optimization, not the enum's zero value.
    /// </summary>
    [Id(2)] public ProposalIntelligenceProgramType ProgramType { get; set; } = ProposalIntelligenceProgramType.ProposalSiegeOptimization;
    [Id(3)] public string TemplateCode { get; set; }
    [Id(4)] public string ModelKey { get; set; }
    /// <summary>
    /// Defaults to true, so a candidate run is persisted unless the caller turns it off.
    /// </summary>
    [Id(5)] public bool PersistCandidateRun { get; set; } = true;
    [Id(6)] public ProposalOptimizationScenarioSettingsDto ScenarioSettings { get; set; }
}

[GenerateSerializer]
public class ProposalOptimizationBundleValidationResultDto
{
    [Id(0)] public bool IsAccepted { get; set; }
    [Id(1)] public bool TrustedAccepted { get; set; }
    [Id(2)] public bool ImportReady { get; set; }
    [Id(3)] public string CandidateRunNo { get; set; }
    [Id(4)] public string CandidateRunId { get; set; }
    [Id(5)] public string SourceRunNo { get; set; }
    [Id(6)] public string SourceRunId { get; set; }
    [Id(7)] public string WorkflowName { get; set; }
    [Id(8)] public string BundleType { get; set; }
    [Id(9)] public string BundleSource { get; set; }
    [Id(10)] public string DecisionDrivenBy { get; set; }
    [Id(11)] public string CandidateSnapshotSource { get; set; }
    /// <summary>
    /// The collection properties start as empty lists on construction, so a newly built result can
    /// be appended to without a null check.
    /// </summary>
    [Id(12)] public List<string> ScopeCategories { get; set; } = new();
    [Id(13)] public List<string> SelectedTrustCategories { get; set; } = new();
    [Id(14)] public string Summary { get; set; }
    [Id(15)] public ProposalOptimizationResultGovernanceBundleDto Bundle { get; set; }
    [Id(16)] public ProposalOptimizationCandidatePersistenceResultDto CandidatePersistence { get; set; }
    [Id(17)] public List<ProposalOptimizationDiagnosticDto> Diagnostics { get; set; } = new();
}

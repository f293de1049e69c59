/*
 * Two immutable records: one carries what ExecuteAsync needs to run an optimization, the other the
 * values its callback applies. A null ExecutionRoute selects the unrouted grain call.
 */
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Models;

namespace CalsaBex.Orleans;

public sealed record ProposalOptimizationExecutionRequest(
    SessionId SessionId,
    string? ExistingMetadata,
    string CorrelationId,
    string Source,
    ProposalOptimizationBundleRequestDto Request,
    ProposalOptimizationExecutionRouteDto? ExecutionRoute = null);

public sealed record ProposalOptimizationAppliedState(
    string Title,
    string Description,
    string ProposalName,
    string Metadata);

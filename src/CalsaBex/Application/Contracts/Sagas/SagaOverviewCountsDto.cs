/*
 * Immutable record of four integer saga counts: total, done, blocked and pending.
 */
namespace CalsaBex.Application.Contracts.Sagas;

public sealed record SagaOverviewCountsDto(int Total, int Done, int Blocked, int Pending);

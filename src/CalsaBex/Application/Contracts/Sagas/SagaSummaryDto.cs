/*
 * Immutable record of a saga ID, a has-snapshot flag and a nullable snapshot.
 */
namespace CalsaBex.Application.Contracts.Sagas;

public sealed record SagaSummaryDto(string SagaId, bool HasSnapshot, SagaSnapshotDto? Snapshot);

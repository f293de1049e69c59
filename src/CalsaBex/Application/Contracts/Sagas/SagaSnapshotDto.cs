/*
 * Immutable saga snapshot with a revision, state, update time, artifact flags, counts, and an
 * optional note and next artifact.
 */
using System;

namespace CalsaBex.Application.Contracts.Sagas;

public sealed record SagaSnapshotDto(int Revision, string State, DateTime UpdatedAt, string? Note, SagaArtifactsDto Artifacts, string? NextArtifact, SagaCountsDto Counts);

/*
 * Immutable value record holding one boolean flag for each of four saga artifacts.
 */
namespace CalsaBex.Application.Contracts.Sagas;

public sealed record SagaArtifactsDto(bool Goal, bool Research, bool Acceptance, bool Plan);

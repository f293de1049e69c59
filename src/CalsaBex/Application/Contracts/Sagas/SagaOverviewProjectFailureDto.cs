/*
 * Immutable record pairing a project Guid with a string naming the error kind.
 */
using System;

namespace CalsaBex.Application.Contracts.Sagas;

public sealed record SagaOverviewProjectFailureDto(Guid ProjectId, string ErrorKind);

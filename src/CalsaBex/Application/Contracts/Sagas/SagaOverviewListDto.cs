/*
 * Immutable record combining three read-only lists: saga overview entries, per-project failures,
 * and truncated project IDs.
 */
using System;
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Sagas;

public sealed record SagaOverviewListDto(IReadOnlyList<SagaOverviewEntryDto> Sagas, IReadOnlyList<SagaOverviewProjectFailureDto> FailedProjects, IReadOnlyList<Guid> TruncatedProjectIds);

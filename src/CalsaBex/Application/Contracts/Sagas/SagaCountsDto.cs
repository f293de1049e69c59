namespace CalsaBex.Application.Contracts.Sagas;

/// <summary>
/// Per-status fork counts on <see cref="SagaDetailDto"/>.
/// </summary>
public sealed record SagaCountsDto(
    int Total,
    int Done,
    int Blocked,
    int Pending,
    int Superseded);

using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Application.Services;

/// <summary>
/// The frontend config as read or saved: its schema version, where it came from, and its snapshot,
/// null while nothing has been stored yet.
/// </summary>
public sealed class FrontendConfigStoreResult
{
    public string SchemaVersion { get; init; } = string.Empty;

    public string Source { get; init; } = string.Empty;

    public FrontendConfigSnapshotDto? Snapshot { get; init; }
}

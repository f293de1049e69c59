/*
 * Defines read-only saga records. One holds a single file's content with its kind and an existence
 * flag. The other is an overview entry with state, revision, counts and a goal excerpt with a
 * truncation flag.
 */
namespace CalsaBex.Application.Contracts.Sagas;

/// <summary>
/// Application 层 saga 只读 DTO 投影。
/// 路径无关（不含磁盘路径字段）。
/// </summary>
public sealed record SagaFileDto(
    string SagaId,
    SagaFileKind Kind,
    bool Exists,
    string Content);

public sealed record SagaOverviewEntryDto(
    Guid ProjectId,
    string SagaId,
    bool HasSnapshot,
    string State,
    int? Revision,
    DateTime? UpdatedAt,
    string? Note,
    SagaOverviewCountsDto Counts,
    string? GoalExcerpt,
    bool GoalTruncated,
    string? ErrorKind = null,
    string? ControlSessionId = null);

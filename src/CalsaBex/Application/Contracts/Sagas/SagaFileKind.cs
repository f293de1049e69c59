using System.Text.Json;

namespace CalsaBex.Application.Contracts.Sagas;

/// <summary>
/// Selector for the four Saga-owned substrate documents the Saga Viewer
/// reads on demand. Each value maps to one on-disk file:
/// </summary>
public enum SagaFileKind
{
    /// <summary><c>goal.md</c> — the Saga's north-star.</summary>
    Goal = 1,

    /// <summary><c>research.md</c> — reconnaissance and prior art notes.</summary>
    Research = 2,

    /// <summary><c>acceptance.md</c> — the Saga's stop condition.</summary>
    Acceptance = 3,

    /// <summary><c>progress.md</c> — the Saga's compression artifact.</summary>
    Progress = 4
}

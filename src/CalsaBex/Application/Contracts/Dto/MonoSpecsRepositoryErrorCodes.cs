namespace CalsaBex.Application.Contracts.Dto;

/// <summary>
/// Stable error codes emitted when a classification save is rejected because the
/// owned repositories would no longer be valid (conflict cases). Callers branch on
/// these codes instead of parsing error messages.
/// </summary>
public static class MonoSpecsRepositoryErrorCodes
{
    /// <summary>
    /// A repository whose id is owned by managed workspace config (or otherwise
    /// reserved) was sent with an incompatible kind. Managed repositories must only
    /// update their label — they are never switched to an optional/non-working kind.
    /// </summary>
    public const string Conflict = "PCode.Project.MonoSpecsRepositoryConflict";
}

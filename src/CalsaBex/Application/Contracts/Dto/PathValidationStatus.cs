namespace CalsaBex.Application.Contracts.Dto;

/// <summary>
/// Stable status codes for path existence/type validation results.
/// These are domain-level constants, not HTTP-layer concerns.
/// </summary>
public enum PathValidationStatus
{
    /// <summary>
    /// Numeric values are stable codes; append new statuses instead of renumbering.
    /// </summary>
    Valid = 0,
    PathNotFound = 1,
    NotADirectory = 2,
    EmptyDirectory = 3,
    DuplicatePath = 4
}

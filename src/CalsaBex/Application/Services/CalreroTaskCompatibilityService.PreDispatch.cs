namespace CalsaBex.Application.Services;

/// <summary>
/// Context for pre-dispatch operations.
/// </summary>
public sealed record CalreroTaskPreDispatchContext(
    string SessionId,
    string WorkingDirectory,
    string ProjectId,
    string ProjectPath);

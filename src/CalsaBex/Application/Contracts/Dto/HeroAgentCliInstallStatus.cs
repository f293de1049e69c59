namespace CalsaBex.Application.Contracts.Dto;

/// <summary>
/// Busy and AlreadyInstalled are outcomes distinct from Failed; keep numeric values stable because
/// callers may persist them.
/// </summary>
public enum HeroAgentCliInstallStatus
{
    NeverRun = 0,
    Succeeded = 1,
    Failed = 2,
    PrerequisiteMissing = 3,
    AlreadyInstalled = 4,
    Unsupported = 5,
    Busy = 6,
    /// <summary>An install has started and is still running; only stream events carry it.</summary>
    Running = 7,
    /// <summary>The request itself was refused (for example a name that cannot be a folder).</summary>
    InvalidRequest = 8
}

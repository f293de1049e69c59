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
    Busy = 6
}

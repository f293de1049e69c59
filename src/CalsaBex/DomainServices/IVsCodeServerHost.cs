namespace CalsaBex.DomainServices;

/// <summary>
/// Supported host operating systems for code-server lifecycle operations.
/// </summary>
public enum HostOperatingSystem
{
    Windows,
    MacOS,
    Linux,
}

/// <summary>
/// Result of a supervised code-server shutdown request.
/// </summary>
public enum CodeServerShutdownOutcome
{
    /// <summary>
    /// Stopped means this request ended the process; AlreadyStopped and NotFound mean it did
    /// nothing.
    /// </summary>
    Stopped,
    AlreadyStopped,
    NotFound,
}

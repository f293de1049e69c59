/*
 * Describes how to launch a process: the executable, its arguments, optional environment variables
 * and optional runtime details.
 */
namespace CalsaBex.DomainServices;

public sealed record ManagedCodeServerProcessSpec(
    string ExecutablePath,
    IReadOnlyList<string> Arguments,
    IReadOnlyDictionary<string, string>? EnvironmentVariables = null,
    string? RuntimeSource = null,
    string? RuntimeVersion = null,
    string? RuntimeHome = null,
    string? InstallState = null);

/*
 * Reads live host state, namely the running operating system and the PATH, install and home
 * folders, and passes it to VsCodeExecutableLocator, which does the candidate search.
 */
namespace CalsaBex.DomainServices;

/// <summary>
/// Reads the host environment at the runtime boundary.
/// </summary>
public static class HostPathEnvironment
{
    public static HostOperatingSystem? CurrentOperatingSystem()
    {
        // Any platform other than Windows, macOS or Linux yields null.
        return OperatingSystem.IsWindows()
            ? HostOperatingSystem.Windows
            : OperatingSystem.IsMacOS()
                ? HostOperatingSystem.MacOS
                : OperatingSystem.IsLinux()
                    ? HostOperatingSystem.Linux
                    : null;
    }

    public static string? LocateVsCode(HostOperatingSystem os)
    {
        // A missing PATH becomes an empty list. Entries are trimmed and blank ones dropped.
        var pathDirectories = (Environment.GetEnvironmentVariable("PATH")
                ?? string.Empty)
            .Split(
                Path.PathSeparator,
                StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

        var environment = new VsCodeSearchEnvironment(
            Environment.GetEnvironmentVariable("LOCALAPPDATA"),
            Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles),
            Environment.GetFolderPath(Environment.SpecialFolder.UserProfile),
            pathDirectories);

        return VsCodeExecutableLocator.Locate(
            os,
            exists: path => File.Exists(path) || Directory.Exists(path),
            environment);
    }
}

/*
 * Opens a host path in the file manager or in Visual Studio Code. HostPathLauncher gets the
 * operating system and the VS Code location from injected delegates. It builds the command with
 * HostPathCommandBuilder, hands it to an IHostProcessStarter, and turns start failures into
 * BusinessException. VsCodeExecutableLocator walks a per-platform list of candidate paths built
 * from a VsCodeSearchEnvironment, and returns the first one the injected predicate accepts.
 */
using Microsoft.Extensions.Logging;
using Volo.Abp;

namespace CalsaBex.DomainServices;

/// <summary>
/// Resolved host paths used to derive Visual Studio Code candidates without touching the OS in tests.
/// </summary>
public sealed record VsCodeSearchEnvironment(
    string? LocalAppData,
    string? ProgramFiles,
    string? UserHome,
    IReadOnlyList<string> PathDirectories);

/// <summary>
/// Orchestration of host OS detection, VS Code discovery,
/// pure launch-command construction, and fire-and-forget process creation.
/// </summary>
public sealed class HostPathLauncher : IHostPathLauncher
{
    private readonly IHostProcessStarter _processStarter;
    private readonly Func<HostOperatingSystem?> _currentOperatingSystem;
    private readonly Func<HostOperatingSystem, string?> _locateVsCode;

    public HostPathLauncher(
        IHostProcessStarter processStarter,
        Func<HostOperatingSystem?> currentOperatingSystem,
        Func<HostOperatingSystem, string?> locateVsCode)
    {
        _processStarter = processStarter;
        _currentOperatingSystem = currentOperatingSystem;
        _locateVsCode = locateVsCode;
    }

    public void Open(HostPathLaunchMode mode, HostPathKind kind, string absolutePath)
    {
        // A null operating system fails here, before any VS Code lookup.
        var operatingSystem = _currentOperatingSystem()
            ?? throw new BusinessException(
                "CalsaBex.VsCodeServer.HostLaunchUnavailable",
                "Opening paths on the host is not supported on this operating system.",
                logLevel: LogLevel.Warning);

        // Only VsCode mode looks up an executable. On macOS a candidate must still be found, even
        // though the built command uses open -a and ignores this path.
        var executablePath = mode == HostPathLaunchMode.VsCode
            ? _locateVsCode(operatingSystem) ?? throw new BusinessException(
                "CalsaBex.VsCodeServer.VsCodeNotFound",
                "Visual Studio Code could not be found on this host.",
                logLevel: LogLevel.Warning)
            : null;

        var command = HostPathCommandBuilder.Build(
            operatingSystem,
            mode,
            kind,
            absolutePath,
            executablePath);

        try
        {
            _processStarter.Start(command);
        }
        catch (BusinessException)
        {
            // A BusinessException from the starter, such as one for a null process, passes through
            // unchanged.
            throw;
        }
        catch (Exception exception)
            when (exception is System.ComponentModel.Win32Exception
                or InvalidOperationException
                or IOException)
        {
            // Only Win32, invalid-operation and IO errors reach here, and they become
            // HostLaunchFailed carrying the system message. Any other exception propagates as it
            // is.
            throw new BusinessException(
                "CalsaBex.VsCodeServer.HostLaunchFailed",
                "The host could not open the path: " + exception.Message,
                logLevel: LogLevel.Warning);
        }
    }
}

/// <summary>
/// Finds VS Code using a host-specific candidate order and an injected existence predicate.
/// </summary>
public static class VsCodeExecutableLocator
{
    public static string? Locate(
        HostOperatingSystem os,
        Func<string, bool> exists,
        VsCodeSearchEnvironment environment)
    {
        ArgumentNullException.ThrowIfNull(exists);
        ArgumentNullException.ThrowIfNull(environment);

        // Every value other than Windows and MacOS uses the Linux list.
        var candidates = os switch
        {
            HostOperatingSystem.Windows => WindowsCandidates(environment),
            HostOperatingSystem.MacOS => MacCandidates(environment),
            _ => LinuxCandidates(environment)
        };

        // The candidate lists are lazy, so probing stops at the first existing path and later
        // candidates are never checked.
        return candidates.FirstOrDefault(exists);
    }

    /// <summary>
    /// Order: the per-user install under LocalAppData, then the Program Files install, then
    /// Code.exe in each PATH directory in PATH order.
    /// </summary>
    private static IEnumerable<string> WindowsCandidates(VsCodeSearchEnvironment environment)
    {
        if (!string.IsNullOrWhiteSpace(environment.LocalAppData))
        {
            yield return WindowsJoin(
                environment.LocalAppData,
                "Programs",
                "Microsoft VS Code",
                "Code.exe");
        }

        if (!string.IsNullOrWhiteSpace(environment.ProgramFiles))
        {
            yield return WindowsJoin(environment.ProgramFiles, "Microsoft VS Code", "Code.exe");
        }

        foreach (var directory in environment.PathDirectories)
        {
            yield return WindowsJoin(directory, "Code.exe");
        }
    }

    private static string WindowsJoin(string first, params string[] rest)
    {
        // Joins with backslashes whatever OS runs this code, and trims trailing backslashes only
        // from the first part. For example, C:\Tools\ and Code.exe give C:\Tools\Code.exe.
        return first.TrimEnd('\\') + @"\" + string.Join(@"\", rest);
    }

    private static IEnumerable<string> MacCandidates(VsCodeSearchEnvironment environment)
    {
        // The system-wide bundle is tried before the one under the user's home.
        yield return "/Applications/Visual Studio Code.app";

        if (!string.IsNullOrWhiteSpace(environment.UserHome))
        {
            yield return Path.Combine(
                environment.UserHome,
                "Applications",
                "Visual Studio Code.app");
        }
    }

    private static IEnumerable<string> LinuxCandidates(VsCodeSearchEnvironment environment)
    {
        // The fixed install locations come before PATH entries, so a copy in any of them wins.
        yield return "/usr/bin/code";
        yield return "/usr/local/bin/code";
        yield return "/snap/bin/code";

        foreach (var directory in environment.PathDirectories)
        {
            yield return Path.Combine(directory, "code");
        }
    }
}

/*
 * Turns an operating system, launch mode, path kind and absolute path into a HostLaunchCommand,
 * then starts it. TryParseMode maps the public mode strings. Build checks that the path is
 * absolute and picks the program for each platform and mode. HostProcessStarter runs the result
 * without a shell, using a verbatim argument string for Explorer and a list of separate arguments
 * for the other programs.
 */
using System.Runtime.InteropServices;
using Microsoft.Extensions.Logging;
using Volo.Abp;

namespace CalsaBex.DomainServices;

/// <summary>
/// When RawArguments is set, HostProcessStarter uses it as it is and ignores ArgumentList.
/// </summary>
public sealed record HostLaunchCommand(
    string FileName,
    IReadOnlyList<string> ArgumentList,
    string? RawArguments = null);

/// <summary>
/// Pure platform mapping for the host-open use case.
/// The command intentionally omits a shell and is therefore safe for validated user paths.
/// </summary>
public static class HostPathCommandBuilder
{
    /// <summary>
    /// Parses the public mode value without exposing a native OS command to callers.
    /// </summary>
    public static bool TryParseMode(string? value, out HostPathLaunchMode mode)
    {
        // Matching is exact and case-sensitive. Null or any other text returns false with mode set
        // to Explorer.
        switch (value)
        {
            case "explorer":
                mode = HostPathLaunchMode.Explorer;
                return true;
            case "vscode":
                mode = HostPathLaunchMode.VsCode;
                return true;
            default:
                mode = HostPathLaunchMode.Explorer;
                return false;
        }
    }

    public static HostLaunchCommand Build(
        HostOperatingSystem os,
        HostPathLaunchMode mode,
        HostPathKind kind,
        string absolutePath,
        string? vsCodeExecutablePath = null)
    {
        if (!IsAbsoluteHostPath(absolutePath))
        {
            throw new ArgumentException(
                "The host launch path must be absolute.",
                nameof(absolutePath));
        }

        // On macOS, open -R reveals a file in Finder, while on Linux xdg-open gets the file's
        // parent folder. VS Code on macOS is opened by application name, so vsCodeExecutablePath
        // is ignored there.
        return (os, mode) switch
        {
            (HostOperatingSystem.Windows, HostPathLaunchMode.Explorer) =>
                BuildWindowsExplorer(kind, absolutePath),
            (HostOperatingSystem.Windows, HostPathLaunchMode.VsCode) =>
                new HostLaunchCommand(RequireExecutable(vsCodeExecutablePath), [absolutePath]),
            (HostOperatingSystem.MacOS, HostPathLaunchMode.Explorer) =>
                kind == HostPathKind.File
                    ? new HostLaunchCommand("open", ["-R", absolutePath])
                    : new HostLaunchCommand("open", [absolutePath]),
            (HostOperatingSystem.MacOS, HostPathLaunchMode.VsCode) =>
                new HostLaunchCommand("open", ["-a", "Visual Studio Code", absolutePath]),
            (HostOperatingSystem.Linux, HostPathLaunchMode.Explorer) =>
                new HostLaunchCommand(
                    "xdg-open",
                    [kind == HostPathKind.File ? ParentFolderOf(absolutePath) : absolutePath]),
            (HostOperatingSystem.Linux, HostPathLaunchMode.VsCode) =>
                new HostLaunchCommand(RequireExecutable(vsCodeExecutablePath), [absolutePath]),
            _ => throw new ArgumentOutOfRangeException(
                nameof(mode),
                mode,
                "Unsupported host launch combination.")
        };
    }

    private static bool IsAbsoluteHostPath(string path)
    {
        if (string.IsNullOrWhiteSpace(path))
        {
            return false;
        }

        // Windows drive roots such as E:\project must be valid absolute
        // destinations even when this helper executes on a non-Windows host.
        var isWindowsDrivePath =
            path.Length >= 3
            && char.IsAsciiLetter(path[0])
            && path[1] == ':'
            && (path[2] == '\\' || path[2] == '/');
        var isWindowsUncPath = path.StartsWith(@"\\", StringComparison.Ordinal);

        // Otherwise the runtime's own rooted check decides, so on Linux /srv/project passes, while
        // E:/project passes only through the drive test.
        return isWindowsDrivePath || isWindowsUncPath || Path.IsPathRooted(path);
    }

    private static HostLaunchCommand BuildWindowsExplorer(HostPathKind kind, string absolutePath)
    {
        // The target is wrapped in double quotes inside the raw argument string, so a quote in the
        // path would end the quoted span early.
        if (absolutePath.Contains('"'))
        {
            throw new ArgumentException(
                "A Windows host path cannot contain a double quote.",
                nameof(absolutePath));
        }

        var target = "\"" + TrimWindowsTrailingSeparator(absolutePath) + "\"";
        // For a file, /select, followed by the quoted path opens the folder with that file
        // selected. A folder is opened directly.
        return kind == HostPathKind.File
            ? new HostLaunchCommand(
                "explorer.exe",
                Array.Empty<string>(),
                RawArguments: "/select," + target)
            : new HostLaunchCommand(
                "explorer.exe",
                Array.Empty<string>(),
                RawArguments: target);
    }

    private static string TrimWindowsTrailingSeparator(string path)
    {
        // Example: C:\proj\ becomes C:\proj, but C:\ trims to C:, which ends with a colon, so the
        // drive root C:\ is kept unchanged. Forward slashes are not trimmed.
        var trimmed = path.TrimEnd('\\');
        return trimmed.EndsWith(':') ? path : trimmed;
    }

    private static string ParentFolderOf(string absolutePath)
    {
        // A root such as / has no parent, so the root itself is used, and the path itself serves
        // as a last resort.
        return Path.GetDirectoryName(absolutePath)
            ?? Path.GetPathRoot(absolutePath)
            ?? absolutePath;
    }

    private static string RequireExecutable(string? executablePath)
    {
        // Build can be called without the launcher's check, so null, empty or blank paths throw
        // VsCodeNotFound here too.
        return string.IsNullOrWhiteSpace(executablePath)
            ? throw new BusinessException(
                "CalsaBex.VsCodeServer.VsCodeNotFound",
                "Visual Studio Code could not be found on this host.",
                logLevel: LogLevel.Warning)
            : executablePath;
    }
}

public sealed class HostProcessStarter : IHostProcessStarter
{
    public void Start(HostLaunchCommand command)
    {
        // With UseShellExecute false, FileName is run directly with no shell.
        var startInfo = new System.Diagnostics.ProcessStartInfo(command.FileName)
        {
            UseShellExecute = false,
            CreateNoWindow = true
        };

        // Preserve the Explorer argument spelling exactly (including /select,).
        if (command.RawArguments is not null)
        {
            // Only one of Arguments and ArgumentList is ever filled, because Process.Start rejects
            // a start info that sets both.
            startInfo.Arguments = command.RawArguments;
        }
        else
        {
            foreach (var argument in command.ArgumentList)
            {
                // Each entry is passed as one argument and quoted by the runtime, so spaces in a
                // path do not split it.
                startInfo.ArgumentList.Add(argument);
            }
        }

        // Disposing only releases the process handle. The started program keeps running and is not
        // awaited.
        using var process = System.Diagnostics.Process.Start(startInfo)
            ?? throw new BusinessException(
                "CalsaBex.VsCodeServer.HostLaunchFailed",
                $"'{command.FileName}' could not be started.",
                logLevel: LogLevel.Warning);
    }
}

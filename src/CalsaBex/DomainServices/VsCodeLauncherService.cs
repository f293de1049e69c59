/*
 * Opens an existing directory in VS Code by starting a platform-specific shell command.
 * OpenInVsCodeAsync checks the path with IsValidWorkingDirectory, builds start info for the
 * current OS, then starts the process. Every failure, including an unsupported OS, is logged and
 * reported as false rather than thrown.
 */
using Microsoft.Extensions.Logging;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace CalsaBex.DomainServices;

[AutoConstructor]
public partial class VsCodeLauncherService : IVsCodeLauncherService
{
    private readonly ILogger<VsCodeLauncherService> _logger;

    /// <summary>
    /// Runs synchronously and returns an already completed task; true only when Process.Start
    /// reports that a process was started.
    /// </summary>
    public Task<bool> OpenInVsCodeAsync(string workingDirectory)
    {
        try
        {
            if (!IsValidWorkingDirectory(workingDirectory))
            {
                _logger.LogWarning("Invalid project path: {ProjectPath}", workingDirectory);
                return Task.FromResult(false);
            }

            var startInfo = CreatePlatformSpecificStartInfo(workingDirectory);
            var process = new Process { StartInfo = startInfo };

            var result = process.Start();

            if (result)
            {
                _logger.LogInformation("VS Code launched successfully for path: {ProjectPath}", workingDirectory);
            }
            else
            {
                _logger.LogWarning("Failed to launch VS Code for path: {ProjectPath}", workingDirectory);
            }

            return Task.FromResult(result);
        }
        catch (Exception ex)
        {
            // Also catches the PlatformNotSupportedException from CreatePlatformSpecificStartInfo.
            _logger.LogError(ex, "Error launching VS Code for path: {ProjectPath}", workingDirectory);
            return Task.FromResult(false);
        }
    }

    public bool IsValidWorkingDirectory(string workingDirectory)
    {
        if (string.IsNullOrWhiteSpace(workingDirectory))
        {
            return false;
        }

        try
        {
            // A path that names a file rather than a directory also fails here.
            return Directory.Exists(workingDirectory);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error validating project path: {ProjectPath}", workingDirectory);
            return false;
        }
    }

    private static ProcessStartInfo CreatePlatformSpecificStartInfo(string projectPath)
    {
        var startInfo = new ProcessStartInfo
        {
            UseShellExecute = true,
            CreateNoWindow = false
        };

        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            startInfo.FileName = "cmd";
            // The empty quoted argument fills start's window-title slot, so the quoted "code" is
            // taken as the program to run.
            startInfo.Arguments = $"/c start \"\" \"code\" \"{projectPath}\"";
        }
        else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
        {
            startInfo.FileName = "bash";
            // The trailing & backgrounds VS Code so bash exits at once; the path sits inside
            // single quotes, so it is escaped first.
            startInfo.Arguments = $"-c \"code '{EscapeForBashSingleQuotes(projectPath)}' &\"";
        }
        else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
        {
            startInfo.FileName = "bash";
            startInfo.Arguments = $"-c \"code '{EscapeForBashSingleQuotes(projectPath)}' &\"";
        }
        else
        {
            throw new PlatformNotSupportedException("Unsupported operating system for VS Code launch");
        }

        return startInfo;
    }

    private static string EscapeForBashSingleQuotes(string value)
    {
        // Each single quote becomes close-quote, escaped quote, reopen; each double quote becomes
        // a $'...' hex escape so it cannot end the outer double-quoted -c argument.
        return value.Replace("'", "'\\''").Replace("\"", "'$'\\x22''");
    }
}

using System;
using System.IO;
using CalsaBex.ClaudeHelper.Utils;

namespace CalsaBex.Web.Startup;

/// <summary>
/// Utility class for detecting the runtime environment
/// </summary>
public static class EnvironmentDetector
{
    /// <summary>
    /// Detects if the application is running inside a Docker/container environment.
    /// Uses multiple detection methods for reliability.
    /// </summary>
    /// <returns>True if running in a container, false otherwise</returns>
    public static bool IsContainerEnvironment()
    {
        // The detection result is cached on first call; later calls never touch the file system
        // again, so a change in environment after startup is not seen.
        if (_isContainerEnvironment.HasValue)
            return _isContainerEnvironment.Value;

        _isContainerEnvironment = DetectContainerEnvironment();
        return _isContainerEnvironment.Value;
    }

    /// <summary>
    /// Caches the result of container environment detection to avoid repeated file I/O
    /// </summary>
    private static bool? _isContainerEnvironment;

    /// <summary>
    /// Detects the current deployment type (local development, Docker, etc.)
    /// </summary>
    public static DeploymentType GetDeploymentType()
    {
        // Cached after the first call, like the container flag; the unsynchronized lazy fill can
        // at worst run detection twice, with the same result.
        if (_deploymentType.HasValue)
            return _deploymentType.Value;

        _deploymentType = DetectDeploymentType();
        return _deploymentType.Value;
    }

    private static DeploymentType? _deploymentType;

    /// <summary>
    /// Detects environment capabilities (available tools for development)
    /// </summary>
    public static EnvironmentCapabilities DetectEnvironmentCapabilities()
    {
        // The capabilities object is built once and the same instance is returned to every caller,
        // so mutating it affects all of them.
        if (_capabilities != null)
            return _capabilities;

        _capabilities = new EnvironmentCapabilities
        {
            Platform = GetPlatform()
        };

        if (IsContainerEnvironment())
        {
            // Inside a container the tool and write-access flags stay null rather than false,
            // because they describe the host, which cannot be inspected from here.
            _capabilities.ContainerMountPath = GetContainerMountPath();
            _capabilities.ContainerFirstRunEnabled = true;

            // Note: Git and VSCode installation status can't be detected inside container
            // They are based on host system
        }
        else
        {
            // Local development environment
            _capabilities.HasWriteAccessToProjectRoot = HasWriteAccessToCurrentDirectory();
            // Both tool checks fall back to searching PATH for the final "git" or "code" entry.
            _capabilities.HasGitInstalled = IsGitInstalled();
            _capabilities.HasVsCodeInstalled = IsVsCodeInstalled();
        }

        return _capabilities;
    }

    private static EnvironmentCapabilities? _capabilities;

    /// <summary>
    /// Platform detection
    /// </summary>
    public static string GetPlatform()
    {
        // Anything that is neither Windows nor macOS is reported as "linux", including other
        // Unix-like systems.
        if (OperatingSystem.IsWindows())
            return "windows";
        if (OperatingSystem.IsMacOS())
            return "macos";
        return "linux";
    }

    /// <summary>
    /// Get container mount path
    /// </summary>
    private static string GetContainerMountPath()
    {
        // Default mount path
        return "/app/workdir";
    }

    /// <summary>
    /// Check if current directory has write access
    /// </summary>
    private static bool HasWriteAccessToCurrentDirectory()
    {
        try
        {
            // Probes write access by actually creating and deleting a file in the working
            // directory; any failure, including a leftover file that cannot be deleted, reports
            // false.
            var projectRoot = Directory.GetCurrentDirectory();
            var testFile = Path.Combine(projectRoot, ".write_test");
            File.WriteAllText(testFile, "test");
            File.Delete(testFile);
            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Check if Git is installed (local development only)
    /// </summary>
    private static bool IsGitInstalled()
    {
        try
        {
            var paths = new[]
            {
                "/usr/local/bin/git",
                "/usr/bin/git",
                "/mnt/c/Program Files/Git/cmd/git.exe",
                "git"
            };

            foreach (var path in paths)
            {
                if (path == "git") return CommandUtil.ExecutableResolver.IsExecutableAvailable(path); // In PATH
                if (File.Exists(path)) return true;
            }

            return false;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Check if VSCode is installed (local development only)
    /// </summary>
    private static bool IsVsCodeInstalled()
    {
        try
        {
            var paths = new[]
            {
                "/usr/local/bin/code",
                "/usr/bin/code",
                "/mnt/c/Program Files/Microsoft VS Code/Code.exe",
                "code"
            };

            foreach (var path in paths)
            {
                if (path == "code") return CommandUtil.ExecutableResolver.IsExecutableAvailable(path); // In PATH
                if (File.Exists(path)) return true;
            }

            return false;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Checks for indicators that the application is running inside a container
    /// </summary>
    private static bool DetectContainerEnvironment()
    {
        // Any I/O or permission error falls through to false, so non-Linux hosts are treated as
        // not containerized.
        try
        {
            // Method 1: Check for .dockerenv file (most reliable for Docker)
            if (File.Exists("/.dockerenv"))
                return true;

            // Method 2: Check cgroup for docker/containerd/kubepods
            const string cgroupPath = "/proc/1/cgroup";
            if (File.Exists(cgroupPath))
            {
                var content = File.ReadAllText(cgroupPath);
                // A substring match on PID 1's cgroup file, e.g. a line containing "/docker/abc"
                // or "kubepods", marks the process as containerized.
                if (content.Contains("docker") || content.Contains("containerd") || content.Contains("kubepods"))
                    return true;
            }
        }
        catch
        {
            // If we can't read these files (non-Linux systems, permission errors, etc.),
            // assume we're not in a container rather than failing
        }

        return false;
    }

    /// <summary>
    /// Detects deployment type (local development, Docker, etc.)
    /// </summary>
    private static DeploymentType DetectDeploymentType()
    {
        // Check for container environment first
        if (IsContainerEnvironment())
            return DeploymentType.Docker;

        // Check for local development environment indicators
        var workingDirectory = System.IO.Directory.GetCurrentDirectory();
        // The solution file is looked up only in the current working directory, so starting from a
        // subfolder misses it.
        var projectRoot = System.IO.Path.Combine(workingDirectory, "PCode.sln");
        var hasSolutionFile = System.IO.File.Exists(projectRoot);

        // Check if we can find VSCode and Git in common locations (WSL/local development)
        // This includes WSL paths: /usr/local/bin and /mnt/c/Program Files
        var hasVsCodeInstalled = System.IO.File.Exists("/usr/local/bin/code") ||
                                System.IO.File.Exists("/usr/bin/code") ||
                                System.IO.File.Exists("/mnt/c/Program Files/Microsoft VS Code/Code.exe");

        // Unlike the capability checks, these path probes have no PATH fallback, so tools
        // installed elsewhere do not count.
        var hasGitInstalled = System.IO.File.Exists("/usr/local/bin/git") ||
                             System.IO.File.Exists("/usr/bin/git") ||
                             System.IO.File.Exists("/mnt/c/Program Files/Git/cmd/git.exe");

        // If we have the solution file OR both development tools installed, it's likely local development
        if (hasSolutionFile || (hasVsCodeInstalled && hasGitInstalled))
            return DeploymentType.LocalDevelopment;

        // A host that is neither a container nor shows local-development signs is reported as
        // Unknown rather than guessed.
        return DeploymentType.Unknown;
    }
}

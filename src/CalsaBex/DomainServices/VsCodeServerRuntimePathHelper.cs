/*
 * Resolves code-server directory paths beneath the runtime data root. The server data directory is
 * the data root plus "code-server"; the process state file and the "workspaces" folder sit inside
 * it. The configuration overloads read the configured runtime home and the "DataDir" key, while
 * the string overloads pass no runtime base path.
 */
using Microsoft.Extensions.Configuration;
using CalsaBex.Application.Contracts.Configuration;

namespace CalsaBex.DomainServices;

public static class VsCodeServerRuntimePathHelper
{
    public const string CodeServerManagedDataDirectoryName = "code-server";
    public const string ManagedProcessStateFileName = "managed-process.pid.json";

    /// <summary>
    /// Throws when configuration is null. The runtime home and DataDir are handed to
    /// RuntimePathResolver, which decides the data root.
    /// </summary>
    public static string ResolveServerDataDirectory(
        IConfiguration configuration,
        string implementationId = "code-server",
        string? currentDirectory = null)
    {
        ArgumentNullException.ThrowIfNull(configuration);

        return ResolveServerDataDirectory(
            RuntimePathsOptions.ResolveConfiguredHome(configuration),
            configuration["DataDir"],
            implementationId,
            currentDirectory);
    }

    /// <summary>
    /// Passes a null runtime base path, so only configuredDataDir and currentDirectory shape the
    /// root.
    /// </summary>
    public static string ResolveServerDataDirectory(
        string? configuredDataDir,
        string implementationId = "code-server",
        string? currentDirectory = null)
    {
        return ResolveServerDataDirectory(
            configuredRuntimeBasePath: null,
            configuredDataDir,
            implementationId,
            currentDirectory);
    }

    private static string ResolveServerDataDirectory(
        string? configuredRuntimeBasePath,
        string? configuredDataDir,
        string implementationId,
        string? currentDirectory)
    {
        return Path.Combine(
            RuntimePathResolver.ResolveDataRoot(
                configuredRuntimeBasePath,
                configuredDataDir,
                currentDirectory),
            CodeServerManagedDataDirectoryName);
    }

    /// <summary>
    /// Throws on a null, empty or whitespace directory. For example, "/d/code-server" gives
    /// "/d/code-server/managed-process.pid.json".
    /// </summary>
    public static string ResolveManagedProcessStatePath(string serverDataDirectory)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(serverDataDirectory);
        return Path.Combine(serverDataDirectory, ManagedProcessStateFileName);
    }

    /// <summary>
    /// Returns "workspaces" under the configuration-resolved server data directory.
    /// </summary>
    public static string ResolveWorkspaceDirectory(
        IConfiguration configuration,
        string implementationId = "code-server",
        string? currentDirectory = null)
    {
        ArgumentNullException.ThrowIfNull(configuration);
        return Path.Combine(
            ResolveServerDataDirectory(configuration, implementationId, currentDirectory),
            "workspaces");
    }

    /// <summary>
    /// Same as the configuration overload, but the root comes from the DataDir string alone.
    /// </summary>
    public static string ResolveWorkspaceDirectory(
        string? configuredDataDir,
        string implementationId = "code-server",
        string? currentDirectory = null)
    {
        return Path.Combine(
            ResolveServerDataDirectory(configuredDataDir, implementationId, currentDirectory),
            "workspaces");
    }
}

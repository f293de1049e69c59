/*
 * Describes one selectable code-server implementation: its identity, capability list, data
 * directory and vault names, an availability check against resolved settings, and start and stop.
 * It also builds file, folder and workspace launch URLs. EnsureStartedAsync yields the launch
 * context that each URL builder takes, and disposal is asynchronous.
 */
using CalsaBex.Application.Contracts.Configuration;
using Volo.Abp.DependencyInjection;

namespace CalsaBex.DomainServices;

public interface ICodeServer : IAsyncDisposable
{
    string ImplementationId { get; }
    string DisplayName { get; }
    IReadOnlyList<string> Capabilities { get; }
    string DataDirectory { get; }
    string VaultId { get; }
    string VaultName { get; }
    CodeServerImplementationAvailability GetAvailability(VsCodeServerImplementationResolvedSettings settings);
    Task<VsCodeServerLaunchContext> EnsureStartedAsync(VsCodeServerImplementationResolvedSettings settings, CancellationToken cancellationToken = default);
    Task StopAsync(CancellationToken cancellationToken = default);
    string BuildFileLaunchUrl(VsCodeServerLaunchContext context, string filePath, string? language);
    string BuildFolderLaunchUrl(VsCodeServerLaunchContext context, string folderPath, string? language);
    string BuildWorkspaceLaunchUrl(VsCodeServerLaunchContext context, string workspacePath, string? language);
}

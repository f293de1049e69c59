/*
 * Creates and removes per-session git worktrees under a workspace root. CreateWorkspaceAsync
 * derives the worktree path and branch name from the session id and asks the git service to create
 * the worktree from the session's base branch. It records the path on the session only when that
 * succeeds. DeleteWorkspaceAsync later uses that recorded path together with the project path from
 * the repository. A false result from the git service is only logged and never thrown, so callers
 * learn of a failed creation only through WorkingDirectory staying unset.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using CalsaBex.Models;
using CalsaBex.DomainServices.Options;
using Volo.Abp.DependencyInjection;

namespace CalsaBex.DomainServices;

[AutoConstructor]
public partial class WorkspaceService : IWorkspaceService
{
    private readonly IGitService _gitService;
    private readonly IProjectRepository _projectRepository;
    private readonly ILogger<WorkspaceService> _logger;
    private readonly IOptions<WorkspaceOptions> _workspaceOptions;

    public async Task CreateWorkspaceAsync(Session session, string projectPath)
    {
        var workspaceRoot = GetWorkspaceRoot();
        // Example: root /srv/ws and session id abc give the worktree /srv/ws/abc/worktree and the
        // branch workspace/abc.
        var worktreePath = Path.Combine(workspaceRoot, session.Id.Value, "worktree");
        var branchName = $"workspace/{session.Id.Value}";

        _logger.LogInformation("Creating workspace for session {SessionId} at {WorktreePath} on branch {BranchName}",
            session.Id, worktreePath, branchName);

        var success = await _gitService.CreateWorktreeAsync(projectPath, worktreePath, branchName, session.BaseBranch);

        if (success)
        {
            session.WorkingDirectory = worktreePath;
            _logger.LogInformation("Workspace created successfully for session {SessionId}", session.Id);
        }
        else
        {
            _logger.LogError("Failed to create workspace for session {SessionId}", session.Id);
        }
    }

    public async Task DeleteWorkspaceAsync(Session session)
    {
        // A session whose worktree was never created successfully has no WorkingDirectory, so
        // deletion stops here with a warning.
        if (string.IsNullOrEmpty(session.WorkingDirectory))
        {
            _logger.LogWarning("Cannot delete workspace: session {SessionId} has no WorkingDirectory", session.Id);
            return;
        }

        _logger.LogInformation("Deleting workspace for session {SessionId} at {WorktreePath}",
            session.Id, session.WorkingDirectory);

        // The worktree is removed through the repository at the path of the session's project, not
        // through the worktree path alone.
        var project = await _projectRepository.GetAsync(session.ProjectId);
        var success = await _gitService.DeleteWorktreeAsync(project.Path, session.WorkingDirectory);

        // WorkingDirectory stays set after this call, whether or not the deletion succeeded.
        if (success)
        {
            _logger.LogInformation("Workspace deleted successfully for session {SessionId} (branch preserved)", session.Id);
        }
        else
        {
            _logger.LogError("Failed to delete workspace for session {SessionId}", session.Id);
        }
    }

    /// <summary>
    /// Returns the configured root only when it is set, absolute, existing or creatable, and passes
    /// the attribute probe. Every other case falls back to &lt;temp&gt;/pcode/workspaces, which is
    /// not created here. The options are read again on each call.
    /// </summary>
    private string GetWorkspaceRoot()
    {
        var options = _workspaceOptions.Value;

        if (string.IsNullOrWhiteSpace(options.WorkspaceRoot))
        {
            _logger.LogDebug("WorkspaceRoot not configured, using system Temp directory");
            return Path.Combine(Path.GetTempPath(), "pcode", "workspaces");
        }

        var configuredPath = options.WorkspaceRoot;

        // A relative path is rejected rather than resolved against the current directory.
        if (!Path.IsPathRooted(configuredPath))
        {
            _logger.LogWarning("WorkspaceRoot must be an absolute path. Configured value: {ConfiguredPath}. Falling back to Temp directory.", configuredPath);
            return Path.Combine(Path.GetTempPath(), "pcode", "workspaces");
        }

        if (!Directory.Exists(configuredPath))
        {
            // Only UnauthorizedAccessException and IOException fall back to Temp. Any other
            // exception from creating the directory reaches the caller.
            if (options.AutoCreateDirectory)
            {
                try
                {
                    Directory.CreateDirectory(configuredPath);
                    _logger.LogInformation("Created workspace directory at {WorkspaceRoot}", configuredPath);
                }
                catch (UnauthorizedAccessException ex)
                {
                    _logger.LogWarning(ex, "Failed to create workspace directory at {WorkspaceRoot}. Falling back to Temp directory.", configuredPath);
                    return Path.Combine(Path.GetTempPath(), "pcode", "workspaces");
                }
                catch (IOException ex)
                {
                    _logger.LogWarning(ex, "Failed to create workspace directory at {WorkspaceRoot}. Falling back to Temp directory.", configuredPath);
                    return Path.Combine(Path.GetTempPath(), "pcode", "workspaces");
                }
            }
            else
            {
                _logger.LogWarning("WorkspaceRoot directory does not exist at {WorkspaceRoot} and AutoCreateDirectory is false. Falling back to Temp directory.", configuredPath);
                return Path.Combine(Path.GetTempPath(), "pcode", "workspaces");
            }
        }

        try
        {
            // Reading Attributes forces a file-system query on the directory. Only a denied query
            // is caught; any other error propagates.
            var dirInfo = new DirectoryInfo(configuredPath);
            _ = dirInfo.Attributes;
        }
        catch (UnauthorizedAccessException ex)
        {
            _logger.LogWarning(ex, "No read access to WorkspaceRoot at {WorkspaceRoot}. Falling back to Temp directory.", configuredPath);
            return Path.Combine(Path.GetTempPath(), "pcode", "workspaces");
        }

        _logger.LogDebug("Using configured WorkspaceRoot: {WorkspaceRoot}", configuredPath);
        return configuredPath;
    }
}

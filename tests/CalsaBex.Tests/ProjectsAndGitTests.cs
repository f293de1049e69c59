/*
 * Integration tests on the shared started host. Each test calls gRPC methods by full name through
 * host.CallAsync and reads the response's Result. CreateProjectAsync makes a git repository under
 * the host's home with a staged, uncommitted readme and registers it as a project. Git runs the
 * git tool in a folder and fails the test on any nonzero exit. The settings test starts its own
 * HostFixture, so that a config file written before start-up is what that host loads.
 */
using CalsaBex.HttpApi.GrpcContracts.Project.V1;
using Xunit;

namespace CalsaBex.Tests;

/// <summary>The demo project, saved git monitoring settings, watchers of deleted projects, recent remotes.</summary>
[Collection(HostCollection.Name)]
public class ProjectsAndGitTests(HostFixture host)
{
    [Fact]
    public async Task The_demo_project_is_copied_from_the_bundled_content_once_and_answered_again_after()
    {
        // Both calls go to the same host, so the second returns the project the first created. The
        // monospecs.yaml check shows that the bundled content landed under the returned path.
        var first = (await host.CallAsync<CreateDemoProjectResponse>("tallatia.project.v1.ProjectService/CreateDemoProject", new CreateDemoProjectRequest())).Result;
        var second = (await host.CallAsync<CreateDemoProjectResponse>("tallatia.project.v1.ProjectService/CreateDemoProject", new CreateDemoProjectRequest())).Result;

        Assert.Equal(first.Id, second.Id);
        Assert.True(first.IsMonoSpecs);
        Assert.True(File.Exists(Path.Combine(first.Path, ".tallatia", "monospecs.yaml")));
    }

    [Fact]
    public async Task Git_monitoring_settings_saved_before_a_start_are_the_ones_the_started_host_reports()
    {
        var restarted = new HostFixture();
        // The folder sits under the new host's home and is written before InitializeAsync, so the
        // host reads git-config.yaml when it starts.
        var configFolder = Directory.CreateDirectory(Path.Combine(restarted.Home, "saves", "save0", "config", "frontend-config")).FullName;
        File.WriteAllText(Path.Combine(configFolder, "git-config.yaml"), "monitoring:\n  autoRefreshEnabled: false\n  maxMonitoredRepositories: 5\n");
        // The saved value is put back right after start-up and again in finally. The process-wide
        // variable is then as it was for the other tests, whether start-up succeeds or throws.
        var ghConfig = Environment.GetEnvironmentVariable("GH_CONFIG_DIR");
        try
        {
            await restarted.InitializeAsync();
            Environment.SetEnvironmentVariable("GH_CONFIG_DIR", ghConfig);
            var status = (await restarted.CallAsync<GetProjectGitWatchStatusResponse>("tallatia.project.v1.ProjectService/GetProjectGitWatchStatus",
                new GetProjectGitWatchStatusRequest { ProjectId = Guid.NewGuid().ToString() })).Result;

            Assert.Equal((false, 5), (status.GitAutoRefreshEnabled, status.MaxMonitoredRepositories));
        }
        finally
        {
            Environment.SetEnvironmentVariable("GH_CONFIG_DIR", ghConfig);
            await restarted.DisposeAsync();
        }
    }

    [Fact]
    public async Task A_deleted_project_loses_its_git_watch_status()
    {
        var (project, _) = await CreateProjectAsync();
        var watchStatus = new GetProjectGitWatchStatusRequest { ProjectId = project.Id };
        // The forced status read comes before the first watch-status read. That read is then
        // expected to list the root "." as monitored.
        await host.CallAsync<GetGitStatusResponse>("tallatia.project.v1.GitService/GetGitStatus", new GetGitStatusRequest { ProjectId = project.Id, ForceRefresh = true });
        var watched = (await host.CallAsync<GetProjectGitWatchStatusResponse>("tallatia.project.v1.ProjectService/GetProjectGitWatchStatus", watchStatus)).Result;

        await host.CallAsync<DeleteProjectResponse>("tallatia.project.v1.ProjectService/DeleteProject", new DeleteProjectRequest { Id = project.Id });
        var deleted = (await host.CallAsync<GetProjectGitWatchStatusResponse>("tallatia.project.v1.ProjectService/GetProjectGitWatchStatus", watchStatus)).Result;

        Assert.Equal(".", Assert.Single(watched.MonitoredRepositories));
        Assert.Empty(deleted.MonitoredRepositories);
    }

    [Fact]
    public async Task A_push_that_went_through_puts_the_remote_on_the_recently_changed_list_and_a_failed_one_does_not()
    {
        var (project, folder) = await CreateProjectAsync();
        // A local bare repository serves as the push target.
        var bare = Directory.CreateTempSubdirectory("pushed-remote").FullName;
        Git(bare, "init -q --bare");
        var remote = $"https://example.test/owner/{Path.GetFileName(folder)}";
        Git(folder, $"remote add origin {remote}.git");
        // insteadOf rewrites the https URL to the bare folder. Pushes therefore go to disk while
        // the project's remote is still reported by the https URL. The remote is added with
        // ".git", yet the list is expected to hold it without that suffix.
        Git(folder, $"config url.{bare}.insteadOf {remote}.git");
        // Commits the readme that CreateProjectAsync staged.
        Git(folder, "commit -q -m first");
        var push = new PushGitRequest { ProjectId = project.Id };

        // This service push comes before the manual "push -u" below sets an upstream, and the test
        // expects it to fail and leave the remote off the list.
        var refused = (await host.CallAsync<PushGitResponse>("tallatia.project.v1.GitService/PushGit", push)).Result;
        var afterRefused = await RecentRemotesAsync();
        Git(folder, "push -q -u origin main");
        // The empty commit gives the second service push something new to send after the manual
        // push.
        Git(folder, "commit -q --allow-empty -m second");
        var pushed = (await host.CallAsync<PushGitResponse>("tallatia.project.v1.GitService/PushGit", push)).Result;

        Assert.False(refused.Success);
        Assert.DoesNotContain(remote, afterRefused);
        Assert.True(pushed.Success);
        // The remote is expected as the first item, so the newest pushed remote leads the list.
        Assert.Equal(remote, (await RecentRemotesAsync()).First());
    }

    private async Task<List<string>> RecentRemotesAsync()
        => (await host.CallAsync<GetRecentChangedRemotesResponse>("tallatia.project.v1.GitService/GetRecentChangedRemotes", new GetRecentChangedRemotesRequest()))
            .Result.Items.Select(item => item.RemoteUrl).ToList();

    private async Task<(ProjectDto Project, string Folder)> CreateProjectAsync()
    {
        // Eight hex characters of a new Guid keep folder names apart under the shared home.
        var name = "git-project-" + Guid.NewGuid().ToString("N")[..8];
        var folder = Directory.CreateDirectory(Path.Combine(host.Home, "projects", name)).FullName;
        Git(folder, "init -q -b main");
        Git(folder, "config user.name Tests");
        Git(folder, "config user.email tests@example.invalid");
        File.WriteAllText(Path.Combine(folder, "readme.md"), name);
        Git(folder, "add .");
        var project = (await host.CallAsync<CreateProjectResponse>("tallatia.project.v1.ProjectService/CreateProject",
            new CreateProjectRequest { Body = new CreateProjectDto { Name = name, Path = folder } })).Result;
        return (project, folder);
    }

    /// <summary>
    /// Output is not redirected. The call waits for git to exit and fails the test on a nonzero
    /// exit code.
    /// </summary>
    private static void Git(string folder, string arguments)
    {
        using var process = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("git", arguments) { WorkingDirectory = folder })!;
        process.WaitForExit();
        Assert.Equal(0, process.ExitCode);
    }
}

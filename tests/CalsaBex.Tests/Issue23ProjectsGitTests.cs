using CalsaBex.HttpApi.GrpcContracts.Project.V1;
using Xunit;

namespace CalsaBex.Tests;

/// <summary>Issue 23: the demo project, saved git monitoring settings, watchers of deleted projects, recent remotes.</summary>
[Collection(HostCollection.Name)]
public class Issue23ProjectsGitTests(HostFixture host)
{
    [Fact]
    public async Task The_demo_project_is_copied_from_the_bundled_content_once_and_answered_again_after()
    {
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
        var configFolder = Directory.CreateDirectory(Path.Combine(restarted.Home, "saves", "save0", "config", "frontend-config")).FullName;
        File.WriteAllText(Path.Combine(configFolder, "git-config.yaml"), "monitoring:\n  autoRefreshEnabled: false\n  maxMonitoredRepositories: 5\n");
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
}

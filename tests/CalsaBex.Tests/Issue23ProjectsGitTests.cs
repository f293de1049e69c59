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
}

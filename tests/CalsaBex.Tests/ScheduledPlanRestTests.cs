using System.Net.Http.Json;
using System.Text.Json.Nodes;
using CalsaBex.HttpApi.GrpcContracts.Project.V1;
using Xunit;

namespace CalsaBex.Tests;

/// <summary>On the started host, an interval plan saved and read back over REST.</summary>
[Collection(HostCollection.Name)]
public class ScheduledPlanRestTests(HostFixture host)
{
    [Fact]
    public async Task Interval_plan_is_created_updated_and_read_back_over_rest_with_its_window_and_interval()
    {
        var folder = Directory.CreateDirectory(Path.Combine(host.Home, "projects", "interval-plan")).FullName;
        var project = (await host.CallAsync<CreateProjectResponse>("tallatia.project.v1.ProjectService/CreateProject",
            new CreateProjectRequest { Body = new CreateProjectDto { Name = "interval-plan", Path = folder } })).Result;
        JsonObject Plan(int minutes) => new()
        {
            ["type"] = "proposal", ["name"] = "Every half hour",
            ["schedule"] = new JsonObject
            {
                ["mode"] = "recurring", ["timeZone"] = "UTC",
                ["repeat"] = new JsonObject
                {
                    ["rule"] = "interval", ["windowStart"] = "2030-01-01T08:00:00Z", ["windowEnd"] = "2030-01-05T18:00:00Z",
                    ["firstRunAt"] = "2030-01-01T08:30:00Z", ["intervalMinutes"] = minutes,
                },
            },
            ["payload"] = new JsonObject { ["projectId"] = project.Id, ["title"] = "Review", ["chiefComplaint"] = "Add a page", ["type"] = "Proposal" },
        };

        var created = await (await host.Http.PostAsJsonAsync("api/ScheduledPlans", Plan(30))).EnsureSuccessStatusCode().Content.ReadFromJsonAsync<JsonObject>();
        var id = (string)created!["id"]!;
        (await host.Http.PutAsJsonAsync("api/ScheduledPlans/" + id, Plan(45))).EnsureSuccessStatusCode();
        var repeat = (await host.Http.GetFromJsonAsync<JsonObject>("api/ScheduledPlans/" + id))!["schedule"]!["repeat"]!;

        Assert.Equal(30, (int)created["schedule"]!["repeat"]!["intervalMinutes"]!);
        Assert.Equal(45, (int)repeat["intervalMinutes"]!);
        Assert.Equal(DateTimeOffset.Parse("2030-01-01T08:00:00Z"), DateTimeOffset.Parse((string)repeat["windowStart"]!));
        Assert.Equal(DateTimeOffset.Parse("2030-01-05T18:00:00Z"), DateTimeOffset.Parse((string)repeat["windowEnd"]!));
        Assert.Equal(DateTimeOffset.Parse("2030-01-01T08:30:00Z"), DateTimeOffset.Parse((string)repeat["firstRunAt"]!));
    }
}

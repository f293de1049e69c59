/*
 * Drives the host the way a browser front end does. Avatar images are posted as multipart forms
 * through host.Http. Hero, avatar and preset operations go through host.CallAsync using full gRPC
 * method names. Plugin files are written into the host's data home and then fetched by URL.
 * Results are read back through a separate call rather than taken from the response of the call
 * that changed them.
 */
using System.Net;
using System.Net.Http.Json;
using CalsaBex.HttpApi.GrpcContracts.Community.V1;
using CalsaBex.HttpApi.GrpcContracts.Hero.V1;
using Xunit;

namespace CalsaBex.Tests;

/// <summary>Shared custom avatars, a hero's custom avatar, adventure plugins under the data home, preset requirements.</summary>
[Collection(HostCollection.Name)]
public class HeroAvatarsAndPresetsTests(HostFixture host)
{
    /// <summary>
    /// Builds a 16x16 three-band black image with NetVips, encodes it as PNG and posts it as form
    /// field "file" named name+".png". EnsureSuccessStatusCode throws on any non-success status,
    /// and the new id is read from the "avatarId" property of the JSON reply.
    /// </summary>
    private async Task<string> UploadAvatarAsync(string name)
    {
        using var image = NetVips.Image.Black(16, 16, 3);
        using var form = new MultipartFormDataContent { { new ByteArrayContent(image.PngsaveBuffer()) { Headers = { ContentType = new("image/png") } }, "file", name + ".png" } };
        using var response = await host.Http.PostAsync("api/hero/custom-avatar-uploads", form);
        response.EnsureSuccessStatusCode();
        return (await response.Content.ReadFromJsonAsync<System.Text.Json.JsonElement>()).GetProperty("avatarId").GetString()!;
    }

    [Fact]
    public async Task Shared_custom_avatars_come_back_in_the_order_asked()
    {
        // Tuple elements are evaluated left to right, so red is uploaded and finished before blue
        // starts.
        var (red, blue) = (await UploadAvatarAsync("red"), await UploadAvatarAsync("blue"));

        // The order asked for is blue then red, the reverse of upload order, so a pass cannot come
        // from upload order alone.
        var list = (await host.CallAsync<ReorderSharedCustomAvatarsResponse>("tallatia.hero.v1.HeroService/ReorderSharedCustomAvatars",
            new ReorderSharedCustomAvatarsRequest { Body = new ReorderSharedCustomAvatarsDto { AvatarIds = { blue, red } } })).Result;

        // Only the first two entries are compared, because other tests on the shared host upload
        // avatars too.
        Assert.Equal([blue, red], list.Take(2).Select(avatar => avatar.AvatarId));
    }

    [Fact]
    public async Task A_hero_answers_the_custom_avatar_it_was_given()
    {
        var avatarId = await UploadAvatarAsync("face");
        // The hero is created without an avatar, and the update below turns the custom avatar on.
        var hero = (await host.CallAsync<CreateHeroResponse>("tallatia.hero.v1.HeroService/CreateHero", new CreateHeroRequest
        {
            Body = new CreateHeroDto { Name = "Avatar hero", ExecutorType = "ClaudeCodeCli", CliEquipmentId = "claude-code", ModelEquipmentId = "claude-opus-4", Model = "claude-opus-4", IsEnabled = true },
        })).Result;

        // The update repeats every field the created hero returned and adds UseCustomAvatar and
        // the uploaded avatar id.
        await host.CallAsync<UpdateHeroResponse>("tallatia.hero.v1.HeroService/UpdateHero", new UpdateHeroRequest
        {
            Id = hero.Id,
            Body = new UpdateHeroDto
            {
                Name = hero.Name, ExecutorType = hero.ExecutorType, CliEquipmentId = hero.CliEquipmentId, ModelEquipmentId = hero.ModelEquipmentId,
                Model = hero.Model, IsEnabled = true, UseCustomAvatar = true, CustomAvatar = new HeroCustomAvatarDto { AvatarId = avatarId },
            },
        });
        var read = (await host.CallAsync<GetHeroResponse>("tallatia.hero.v1.HeroService/GetHero", new GetHeroRequest { Id = hero.Id })).Result;

        Assert.True(read.UseCustomAvatar);
        // With ?., a missing CustomAvatar gives null and fails the comparison rather than
        // throwing.
        Assert.Equal(avatarId, read.CustomAvatar?.AvatarId);
    }

    [Fact]
    public async Task An_adventure_plugin_under_the_data_home_serves_its_assets()
    {
        // The folder name matches the manifest's pluginId. The request path
        // quavazo-adventure-plugins/grove-plugin/assets/map.txt is expected to serve the
        // assets/map.txt file written below.
        var plugin = Directory.CreateDirectory(Path.Combine(host.Home, "data", "plugins", "quavazo-adventures", "grove-plugin")).FullName;
        File.WriteAllText(Path.Combine(plugin, "manifest.json"), """{ "pluginId": "grove-plugin" }""");
        File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(plugin, "assets")).FullName, "map.txt"), "grove");

        using var response = await host.Http.GetAsync("quavazo-adventure-plugins/grove-plugin/assets/map.txt");

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
    }

    [Fact]
    public async Task Preset_requirements_naming_one_cli_or_a_list_are_both_checked()
    {
        // leaveOpen keeps the MemoryStream usable after the archive is disposed. The archive is
        // only complete once the using block ends, so ToArray is called after it.
        var archive = new MemoryStream();
        using (var zip = new System.IO.Compression.ZipArchive(archive, System.IO.Compression.ZipArchiveMode.Create, leaveOpen: true))
        using (var writer = new StreamWriter(zip.CreateEntry("needs-tools/manifest.json").Open()))
        {
            // Three CLI requirements: one plain name, one with a names list whose first entry is
            // missing and second is "sh", and one tool that is not on PATH. The expected result
            // [true, true, false] means a names list passes when any of its names is found.
            writer.Write("""
                {"id":"needs-tools","version":"1.0.0","scriptKey":"hagitask.needs","displayName":"Needs","title":"Needs","panel":{"title":"Needs","sections":[]},
                 "requirements":[{"type":"cli","name":"gh"},{"type":"cli","name":"shell","names":["no-such-shell-xyz","sh"]},{"type":"cli","name":"no-such-tool-xyz"}]}
                """);
        }
        // The zip goes base64-encoded in the request body. The preset id checked later is the
        // manifest's "id".
        var installed = (await host.CallAsync<InstallCommunityPresetResponse>("tallatia.community.v1.CommunityPresetsService/InstallCommunityPreset",
            new InstallCommunityPresetRequest { Body = new CommunityPresetInstallRequestDto { ArchiveBase64 = Convert.ToBase64String(archive.ToArray()), Publisher = "tests" } })).Result;
        // If install fails, installed.Error is shown as the assertion message.
        Assert.True(installed.Succeeded, installed.Error);

        var check = (await host.CallAsync<CheckPresetTaskRequirementsResponse>("tallatia.community.v1.PresetTasksService/CheckPresetTaskRequirements",
            new CheckPresetTaskRequirementsRequest { Body = new PresetTaskRequirementCheckRequestDto { PresetTaskId = "needs-tools" } })).Result;

        Assert.Equal([true, true, false], check.Requirements.Select(item => item.Passed));
    }
}

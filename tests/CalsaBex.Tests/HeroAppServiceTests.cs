/*
 * Tests the hero application service against the one shared running host. Each call goes through
 * host.WithAsync, so every step runs in a fresh scope, and results are checked by reading back
 * through the same service, the disk, or the gRPC message mapper. Hero and model names get a
 * random six-character suffix, so tests can share the host's data folder without clashing. The
 * name-replay test relies on this: creating a hero under a name that is already taken returns the
 * existing hero.
 */
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Models;
using CalsaBex.Web;
using CalsaBex.Web.Hosting;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Volo.Abp;
using Xunit;

namespace CalsaBex.Tests;

/// <summary>
/// Joins the Host collection, so this class shares the single HostFixture with the other classes in
/// it. xUnit runs classes of one collection one after another, not in parallel.
/// </summary>
[Collection(HostCollection.Name)]
public class HeroAppServiceTests(HostFixture host)
{
    /// <summary>
    /// The model argument fills both ModelEquipmentId and Model. Passing a name the settings do not
    /// know yet makes create add a new user-custom model for it, as the first test and the sync
    /// test rely on.
    /// </summary>
    private static CreateHeroDto NewHero(string name, string model = "claude-sonnet-4") => new()
    {
        Name = name,
        ExecutorType = AIProviderType.ClaudeCodeCli,
        CliEquipmentId = "claude-code",
        ModelEquipmentId = model,
        Model = model,
        IsEnabled = true,
        Soul = "Calm and exact.",
        Configuration = new HeroConfigurationDto
        {
            Traits = [new HeroTraitDto { Name = "Careful", Prompt = "Check twice." }]
        }
    };

    [Fact]
    public async Task A_created_hero_is_listed_and_read_back_with_its_persona_and_wizard_model()
    {
        // Guid "N" format is 32 hex digits without dashes, and [..6] keeps the first six, giving a
        // name such as "Ada 3f9a1c".
        var created = await host.WithAsync(hero => hero.CreateAsync(NewHero("Ada " + Guid.NewGuid().ToString("N")[..6])));

        var read = await host.WithAsync(hero => hero.GetAsync(created.Id));
        var listed = await host.WithAsync(hero => hero.GetListAsync());
        var settings = await host.WithAsync(hero => hero.GetHeroSystemSettingsAsync());

        Assert.Contains(listed, item => item.Id == created.Id);
        // The soul comes back as text and is also written to a file, whose path is returned in
        // SoulPath.
        Assert.Equal("Calm and exact.", read.Soul);
        Assert.True(File.Exists(read.SoulPath));
        // Assert.Single returns the only trait, so this also fails if create stored more or fewer
        // than one.
        Assert.Equal("Check twice.", Assert.Single(read.Configuration.Traits).Prompt);
        // The model identity was new, so a reusable custom model was created for it.
        Assert.Contains(settings.Models, model =>
            model.Id == read.ModelEquipmentId && model.AgentCliId == "claude-code" && model.Source == "user-custom");
    }

    /// <summary>
    /// Copies the executor and equipment fields from an existing hero, so an update built here
    /// changes only the name, the soul and the traits.
    /// </summary>
    private static UpdateHeroDto Edit(HeroDto hero, string name, string? soul, List<HeroTraitDto> traits) => new()
    {
        Name = name,
        ExecutorType = hero.ExecutorType,
        CliEquipmentId = hero.CliEquipmentId,
        ModelEquipmentId = hero.ModelEquipmentId,
        Model = hero.Model,
        IsEnabled = true,
        Soul = soul,
        Configuration = new HeroConfigurationDto { Traits = traits }
    };

    [Fact]
    public async Task An_update_renames_the_hero_and_rewrites_its_persona_files_dropping_the_unused_ones()
    {
        var created = await host.WithAsync(hero => hero.CreateAsync(NewHero("Bea " + Guid.NewGuid().ToString("N")[..6])));
        // The trait file path is captured before the update, because after the update there is no
        // trait left to read it from.
        var oldTraitPath = Assert.Single(created.Configuration.Traits).PromptPath!;

        // An empty trait list removes the one trait the hero had.
        var updated = await host.WithAsync(hero => hero.UpdateAsync(created.Id, Edit(created, "Bea renamed", "Bold now.", [])));

        Assert.Equal("Bea renamed", updated.Name);
        Assert.Equal("Bold now.", File.ReadAllText(updated.SoulPath));
        Assert.Empty(updated.Configuration.Traits);
        Assert.False(File.Exists(oldTraitPath));
    }

    [Fact]
    public async Task A_deleted_hero_is_gone_with_its_persona_folder_and_a_second_delete_fails()
    {
        var created = await host.WithAsync(hero => hero.CreateAsync(NewHero("Cid " + Guid.NewGuid().ToString("N")[..6])));
        // The persona folder is taken as the directory that holds the soul file.
        var personaDirectory = Path.GetDirectoryName(created.SoulPath)!;

        // DeleteAsync returns a plain Task, so the lambda returns 0 to fit WithAsync's
        // Func<IHeroAppService, Task<T>>.
        await host.WithAsync(async hero => { await hero.DeleteAsync(created.Id); return 0; });

        Assert.DoesNotContain(await host.WithAsync(hero => hero.GetListAsync()), item => item.Id == created.Id);
        Assert.False(Directory.Exists(personaDirectory));
        // A second delete of the same id throws ABP's EntityNotFoundException instead of doing
        // nothing.
        await Assert.ThrowsAsync<Volo.Abp.Domain.Entities.EntityNotFoundException>(() =>
            host.WithAsync(async hero => { await hero.DeleteAsync(created.Id); return 0; }));
    }

    [Fact]
    public async Task Creating_a_hero_under_a_taken_name_replays_the_existing_hero_instead_of_adding_one()
    {
        var name = "Dot " + Guid.NewGuid().ToString("N")[..6];
        var first = await host.WithAsync(hero => hero.CreateAsync(NewHero(name)));

        // Same name as the first create, so this returns the first hero instead of adding a second
        // one.
        var again = await host.WithAsync(hero => hero.CreateAsync(NewHero(name)));

        Assert.Equal(first.Id, again.Id);
        // The predicate form of Assert.Single fails if zero or two heroes in the list carry the
        // name.
        Assert.Single(await host.WithAsync(hero => hero.GetListAsync()), item => item.Name == name);
    }

    [Fact]
    public async Task A_changed_custom_model_reports_its_heroes_and_syncs_them_only_with_a_fresh_token()
    {
        // A fresh model name gives a custom model used by this hero alone, which is why exactly
        // one affected hero is expected below.
        var modelName = "model-" + Guid.NewGuid().ToString("N")[..6];
        var created = await host.WithAsync(hero => hero.CreateAsync(NewHero("Eve " + Guid.NewGuid().ToString("N")[..6], modelName)));
        var model = (await host.WithAsync(hero => hero.GetHeroSystemSettingsAsync()))
            .Models.Single(item => item.Id == created.ModelEquipmentId);

        // Only the default parameters change, with effort=high added. The result reports which
        // heroes would be affected and does not change them yet.
        var changed = await host.WithAsync(hero => hero.UpdateModelAsync(model.Id, new UpdateHeroModelDto
        {
            AgentCliId = model.AgentCliId,
            Name = model.Name,
            Family = model.Family,
            SourceLabel = model.SourceLabel,
            DefaultParameters = new Dictionary<string, string> { ["model"] = modelName, ["effort"] = "high" }
        }));

        Assert.Equal(1, changed.SyncImpact.AffectedHeroCount);
        Assert.Contains(created.Name, changed.SyncImpact.SampleHeroNames);
        // Keeps the token up to its first "::" and replaces the rest, so "abc::xyz" becomes
        // "abc::stale". A token that no longer matches is refused with UserFriendlyException.
        await Assert.ThrowsAsync<UserFriendlyException>(() => host.WithAsync(hero => hero.SyncModelAsync(
            model.Id,
            new SyncHeroModelDto { AgentCliId = model.AgentCliId, SyncToken = changed.SyncImpact.SyncToken.Split("::")[0] + "::stale" })));

        // The unmodified token is accepted, and the hero is then updated.
        var synced = await host.WithAsync(hero => hero.SyncModelAsync(
            model.Id,
            new SyncHeroModelDto { AgentCliId = model.AgentCliId, SyncToken = changed.SyncImpact.SyncToken }));

        // UpdatedHeroIds holds ids as strings, so the Guid is converted before comparing.
        Assert.Equal([created.Id.ToString()], synced.UpdatedHeroIds);
        var read = await host.WithAsync(hero => hero.GetAsync(created.Id));
        // After the sync, the hero's model parameters carry the value set on the model.
        Assert.Equal("high", read.Configuration.Model.Parameters["effort"]);
    }

    [Fact]
    public async Task A_hero_and_the_hero_settings_go_through_the_grpc_mapper_with_provider_types_by_name_both_ways()
    {
        var created = await host.WithAsync(hero => hero.CreateAsync(NewHero("Fay " + Guid.NewGuid().ToString("N")[..6])));
        // The mapper is resolved from the root provider, outside any scope.
        var mapper = host.Services.GetRequiredService<CalsaBex.Web.GrpcServices.GrpcMessageMapper>();

        // ToResponse places the DTO in the response's Result, writing the executor enum as its
        // name string.
        var message = mapper.ToResponse<CalsaBex.HttpApi.GrpcContracts.Hero.V1.GetHeroResponse>(created);
        // Mapping the other way parses the name string "CodexCli" back into the enum value.
        var back = mapper.ToDto<CreateHeroDto>(new CalsaBex.HttpApi.GrpcContracts.Hero.V1.CreateHeroDto { Name = "x", ExecutorType = "CodexCli" });

        var settings = mapper.ToResponse<CalsaBex.HttpApi.GrpcContracts.Platform.V1.GetHeroSystemSettingsResponse>(
            await host.WithAsync(hero => hero.GetHeroSystemSettingsAsync()));

        Assert.Equal("ClaudeCodeCli", message.Result.ExecutorType);
        Assert.Equal(AIProviderType.CodexCli, back.ExecutorType);
        Assert.Equal("ClaudeCodeCli", settings.Result.AgentClis.Single(cli => cli.Id == "claude-code").ProviderType);
    }

    [Fact]
    public async Task Achievement_and_quavazo_snapshots_reach_their_grpc_messages()
    {
        var mapper = host.Services.GetRequiredService<CalsaBex.Web.GrpcServices.GrpcMessageMapper>();
        // The dedupe key is random on each run, so no earlier test's event carries the same key.
        var ingested = await host.WithAsync(hero => hero.IngestAchievementEventAsync(new AchievementEventRequestDto
        {
            ViewerId = "viewer-1",
            SourceAction = "review.submitted",
            SourceDedupeKey = "r-" + Guid.NewGuid().ToString("N"),
            OccurredAtUtc = DateTime.UtcNow
        }));
        var quavazo = await host.WithAsync(hero => hero.GetQuavazoStatusAsync());

        var ingestMessage = mapper.ToResponse<CalsaBex.HttpApi.GrpcContracts.Hero.V1.IngestAchievementEventResponse>(ingested);
        var quavazoMessage = mapper.ToResponse<CalsaBex.HttpApi.GrpcContracts.Hero.V1.GetQuavazoStatusResponse>(quavazo);

        // Only counts and one balance are compared, enough to show that nested lists and scalars
        // were copied into the message.
        Assert.Equal(ingested.Global.Tracks.Count, ingestMessage.Result.Global.Tracks.Count);
        Assert.Equal(ingested.Daily.ProductBehaviorGroups.Count, ingestMessage.Result.Daily.ProductBehaviorGroups.Count);
        Assert.Equal(quavazo.PublicBalance, quavazoMessage.Result.PublicBalance);
    }

    [Fact]
    public async Task A_soul_bound_by_catalog_id_takes_the_catalog_text_and_an_unknown_id_is_refused()
    {
        // Takes the first catalog entry, so the catalog needs at least one entry; otherwise [0]
        // throws.
        var entry = host.Services.GetRequiredService<CalsaBex.Application.ISoulMarketplaceCatalogProvider>().GetAll()[0];
        var bound = NewHero("Gus " + Guid.NewGuid().ToString("N")[..6]);
        bound.SoulCatalogId = entry.SoulCatalogId;

        var created = await host.WithAsync(hero => hero.CreateAsync(bound));

        Assert.Equal(entry.SoulCatalogId, created.SoulCatalogId);
        // The catalog text, trimmed, replaces the soul text that NewHero set.
        Assert.Equal(entry.Soul.Trim(), created.Soul);
        var unknown = NewHero("Hal " + Guid.NewGuid().ToString("N")[..6]);
        unknown.SoulCatalogId = "no-such-soul";
        await Assert.ThrowsAsync<UserFriendlyException>(() => host.WithAsync(hero => hero.CreateAsync(unknown)));
    }

    [Fact]
    public async Task A_batch_outside_one_to_ten_heroes_is_refused_before_anything_is_read()
    {
        // Count 11 is one above the allowed range, and the CLI and model ids do not exist. An
        // error about the count therefore shows the count is checked before those ids are looked
        // up.
        var error = await Assert.ThrowsAsync<UserFriendlyException>(() => host.WithAsync(hero =>
            hero.BatchCreateAsync(new BatchCreateHeroDto { Count = 11, AgentCliId = "no-such-cli", ModelId = "x" })));

        Assert.Contains("between 1 and 10", error.Message);
    }
}

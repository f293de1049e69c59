/*
 * Checks which hero options the hero service stores and what the runtime resolver derives from
 * them. Each hero is created through host.WithAsync, and then either read back or resolved through
 * IHeroProviderResolver in a scope of its own. The tests cover which "provider."-prefixed
 * overrides are dropped or kept, and which model parameters reach the runtime settings.
 */
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.ClaudeHelper.AI;
using CalsaBex.ClaudeHelper.AI.Configuration;
using CalsaBex.Models;
using CalsaBex.Web.GrpcServices;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace CalsaBex.Tests;

/// <summary>
/// The hero options key lists as the host's hero service and runtime resolver use them.
/// </summary>
[Collection(HostCollection.Name)]
public class HeroOptionsTests(HostFixture host)
{
    /// <summary>
    /// The name is the CLI id plus a random six-character suffix. With no model parameters given,
    /// the model equipment gets an empty dictionary, so any model must come from ModelEquipmentId
    /// and Model.
    /// </summary>
    private static CreateHeroDto NewHero(AIProviderType type, string cli, string model, Dictionary<string, string>? modelParameters = null) => new()
    {
        Name = cli + " " + Guid.NewGuid().ToString("N")[..6],
        ExecutorType = type,
        CliEquipmentId = cli,
        ModelEquipmentId = model,
        Model = model,
        IsEnabled = true,
        Configuration = new HeroConfigurationDto { Model = new HeroEquipmentDto { Parameters = modelParameters ?? [] } }
    };

    private async Task<ProviderConfiguration> RuntimeConfigurationAsync(HeroDto hero)
    {
        // A scope of its own is created and disposed after the call, as WithAsync does. The
        // resolver takes the hero id as a string.
        using var scope = host.Services.CreateScope();
        // The result is marked non-null with !, so a null from the resolver surfaces as a
        // NullReferenceException where it is used.
        return (await scope.ServiceProvider.GetRequiredService<IHeroProviderResolver>().GetRuntimeConfigurationAsync(hero.Id.ToString()))!;
    }

    [Theory]
    [InlineData(AIProviderType.GeminiCli, "gemini")]
    [InlineData(AIProviderType.CodebuddyCli, "codebuddy")]
    public async Task A_hero_of_a_cli_without_top_level_overrides_is_created_and_runs_on_its_model_parameter(AIProviderType type, string cli)
    {
        var created = await host.WithAsync(hero => hero.CreateAsync(NewHero(type, cli, "model-" + cli)));

        // No stored setting may start with "provider.", compared ordinally.
        Assert.DoesNotContain(created.Configuration.AdditionalSettings.Keys, key => key.StartsWith("provider.", StringComparison.Ordinal));
        // No "model" parameter was given, so the resolved model is the one named on the hero, for
        // example "model-gemini".
        Assert.Equal("model-" + cli, (await RuntimeConfigurationAsync(created)).Model);
    }

    [Fact]
    public async Task A_provider_model_override_submitted_for_a_gemini_hero_is_dropped_rather_than_stored()
    {
        var input = NewHero(AIProviderType.GeminiCli, "gemini", "model-gemini-2");
        // A provider.model override is submitted alongside a matching model name.
        input.Configuration.AdditionalSettings["provider.model"] = "model-gemini-2";

        var created = await host.WithAsync(hero => hero.CreateAsync(input));
        var read = await host.WithAsync(hero => hero.GetAsync(created.Id));

        Assert.DoesNotContain("provider.model", read.Configuration.AdditionalSettings.Keys);
        // The key is not stored, yet the model name appears as the model equipment's "model"
        // parameter.
        Assert.Equal("model-gemini-2", read.Configuration.Model.Parameters["model"]);
    }

    [Fact]
    public async Task A_blank_binary_parameter_keeps_the_executable_path_override()
    {
        var input = NewHero(AIProviderType.ClaudeCodeCli, "claude-code", "claude-sonnet-4");
        // A blank "binary" CLI parameter is sent along with an explicit executable path.
        input.Configuration.Cli = new HeroEquipmentDto { Parameters = new() { ["binary"] = "" } };
        input.Configuration.AdditionalSettings["provider.executablePath"] = "/opt/claude/bin/claude";

        var created = await host.WithAsync(hero => hero.CreateAsync(input));

        // The blank parameter does not clear the path: the stored setting keeps
        // "/opt/claude/bin/claude".
        Assert.Equal("/opt/claude/bin/claude", created.Configuration.AdditionalSettings["provider.executablePath"]);
    }

    [Fact]
    public async Task The_copilot_fusion_tier_of_a_fusion_hero_reaches_the_runtime_settings_and_is_dropped_for_another_model()
    {
        // Both Copilot heroes are given fusionTier=high. Only this one has "fusion" as its model.
        var fusion = await host.WithAsync(hero => hero.CreateAsync(NewHero(
            AIProviderType.GitHubCopilot, "github-copilot", "fusion", new() { ["model"] = "fusion", ["fusionTier"] = "high" })));
        var other = await host.WithAsync(hero => hero.CreateAsync(NewHero(
            AIProviderType.GitHubCopilot, "github-copilot", "gpt-5.4", new() { ["model"] = "gpt-5.4", ["fusionTier"] = "high" })));

        Assert.Equal("high", (await RuntimeConfigurationAsync(fusion)).Settings["fusionTier"]);
        // For the hero on "gpt-5.4", fusionTier is missing from the runtime settings even though
        // it was submitted.
        Assert.DoesNotContain("fusionTier", (await RuntimeConfigurationAsync(other)).Settings.Keys);
    }

    [Fact]
    public async Task After_a_first_experience_event_the_unlock_notification_and_auto_growth_objects_reach_their_grpc_messages()
    {
        var mapper = host.Services.GetRequiredService<GrpcMessageMapper>();
        // A random dedupe key keeps this event distinct from events of earlier runs and tests.
        var ingested = await host.WithAsync(hero => hero.IngestAchievementEventAsync(new AchievementEventRequestDto
        {
            ViewerId = "viewer-1",
            SourceAction = "git-tab.opened",
            SourceDedupeKey = "g-" + Guid.NewGuid().ToString("N"),
            OccurredAtUtc = DateTime.UtcNow
        }));
        var global = await host.WithAsync(hero => hero.GetGlobalAchievementSnapshotAsync());
        var quavazo = await host.WithAsync(hero => hero.GetQuavazoStatusAsync());

        var ingestMessage = mapper.ToResponse<CalsaBex.HttpApi.GrpcContracts.Hero.V1.IngestAchievementEventResponse>(ingested);
        var globalMessage = mapper.ToResponse<CalsaBex.HttpApi.GrpcContracts.Hero.V1.GetGlobalAchievementsResponse>(global);
        var quavazoMessage = mapper.ToResponse<CalsaBex.HttpApi.GrpcContracts.Hero.V1.GetQuavazoStatusResponse>(quavazo);

        // The ! marks assume that, after the ingest, the snapshot has a latest unlock and
        // notification and the status has auto-growth data. A null would throw here.
        Assert.Equal(global.LatestUnlock!.AchievementType, globalMessage.Result.LatestUnlock.AchievementType);
        Assert.Equal(global.LatestNotification!.RewardAmount, globalMessage.Result.LatestNotification.RewardAmount);
        Assert.Equal(ingested.Global.TotalRewardEarned, ingestMessage.Result.Global.TotalRewardEarned);
        Assert.Equal(quavazo.ViewerAutoGrowth!.Status, quavazoMessage.Result.ViewerAutoGrowth.Status);
    }
}

/*
 * Checks which stage a plain message in a proposal session is routed to, and that the generate
 * stage's scenario accepts a roster. The first test calls the static resolver directly, without
 * the host. The second creates a hero through the host, saves it on the fallback emergency team
 * and then on the generate stage roster, and looks for it among the returned members.
 */
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Models;
using CalsaBex.Orleans;
using Xunit;

namespace CalsaBex.Tests;

/// <summary>The stage a plain message of a proposal session is routed to, as ProposalSessionGrain resolves it.</summary>
[Collection(HostCollection.Name)]
public class ProposalSessionTests(HostFixture host)
{
    [Fact]
    public void A_plain_message_in_an_initializing_or_drafting_proposal_routes_to_the_generate_stage()
    {
        Assert.Equal(ProposalStageExecutorKey.Generate, SessionExecutorSelectionResolver.ResolveStageKey(
            MessageAssociationType.None, SessionType.Proposal, SessionStatus.Init));
        Assert.Equal(ProposalStageExecutorKey.Generate, SessionExecutorSelectionResolver.ResolveStageKey(
            MessageAssociationType.None, SessionType.Proposal, SessionStatus.Drafting));
        // ExecutionCompleted routes to the execute stage and Archiving to the archive stage, so
        // the stage follows the session status.
        Assert.Equal(ProposalStageExecutorKey.Execute, SessionExecutorSelectionResolver.ResolveStageKey(
            MessageAssociationType.None, SessionType.Proposal, SessionStatus.ExecutionCompleted));
        Assert.Equal(ProposalStageExecutorKey.Archive, SessionExecutorSelectionResolver.ResolveStageKey(
            MessageAssociationType.None, SessionType.Proposal, SessionStatus.Archiving));
    }

    [Fact]
    public async Task The_generate_stage_scenario_comes_from_the_shipped_prompt_metadata_and_takes_a_roster()
    {
        var hero = await host.WithAsync(heroes => heroes.CreateAsync(new CreateHeroDto
        {
            Name = "Stage " + Guid.NewGuid().ToString("N")[..6],
            ExecutorType = AIProviderType.ClaudeCodeCli,
            CliEquipmentId = "claude-code",
            ModelEquipmentId = "claude-sonnet-4",
            Model = "claude-sonnet-4",
            IsEnabled = true
        }));

        // A stage roster takes heroes only once the fallback crew has one.
        await host.WithAsync(heroes => heroes.SaveScenarioRosterAsync(
            HeroScenarioCatalog.FallbackEmergencyTeam, new SaveHeroScenarioRosterDto { HeroIds = [hero.Id.ToString()] }));
        // The saved roster comes back with its members, which the assertion searches for the new
        // hero's id.
        var roster = await host.WithAsync(heroes => heroes.SaveScenarioRosterAsync(
            HeroScenarioCatalog.GetStageScriptKey(ProposalStageExecutorKey.Generate),
            new SaveHeroScenarioRosterDto { HeroIds = [hero.Id.ToString()] }));

        Assert.Contains(roster.Members, member => member.HeroId == hero.Id.ToString());
    }
}

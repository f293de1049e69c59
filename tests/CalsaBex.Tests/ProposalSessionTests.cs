using CalsaBex.Models;
using CalsaBex.Orleans;
using Xunit;

namespace CalsaBex.Tests;

/// <summary>The stage a plain message of a proposal session is routed to, as ProposalSessionGrain resolves it.</summary>
public class ProposalSessionTests
{
    [Fact]
    public void A_plain_message_in_an_initializing_or_drafting_proposal_routes_to_the_generate_stage()
    {
        Assert.Equal(ProposalStageExecutorKey.Generate, SessionExecutorSelectionResolver.ResolveStageKey(
            MessageAssociationType.None, SessionType.Proposal, SessionStatus.Init));
        Assert.Equal(ProposalStageExecutorKey.Generate, SessionExecutorSelectionResolver.ResolveStageKey(
            MessageAssociationType.None, SessionType.Proposal, SessionStatus.Drafting));
        Assert.Equal(ProposalStageExecutorKey.Execute, SessionExecutorSelectionResolver.ResolveStageKey(
            MessageAssociationType.None, SessionType.Proposal, SessionStatus.ExecutionCompleted));
        Assert.Equal(ProposalStageExecutorKey.Archive, SessionExecutorSelectionResolver.ResolveStageKey(
            MessageAssociationType.None, SessionType.Proposal, SessionStatus.Archiving));
    }
}

/*
 * Unit tests for two static normalizers. One merges the legacy explore flag with an explicit list
 * of planning directions; the other trims a proposal content language and matches it exactly.
 */
using CalsaBex.Application.Contracts.Dto;
using Xunit;

namespace CalsaBex.Tests;

public class ContractsTests
{
    [Fact]
    public void Planning_directions_take_the_legacy_explore_flag_only_without_an_explicit_list()
    {
        // With no list, the false legacy flag decides explore, and that entry records "legacy" as
        // its source.
        var legacy = ProposalPlanningDirections.Normalize(false, null);
        Assert.False(legacy.IsEnabled(ProposalPlanningDirections.ExploreId));
        Assert.Equal("legacy", legacy.Directions.Single(d => d.Id == ProposalPlanningDirections.ExploreId).Source);

        // Once any list is given, the legacy false is ignored and explore stays on though
        // unlisted. The padded, upper-case id is still expected to switch flowchart off.
        var explicitList = ProposalPlanningDirections.Normalize(false, [new PlanningDirectionOptionDto { Id = " FLOWCHART ", Enabled = false }]);
        Assert.True(explicitList.IsEnabled(ProposalPlanningDirections.ExploreId));
        Assert.False(explicitList.IsEnabled(ProposalPlanningDirections.FlowchartId));
    }

    [Fact]
    public void Planning_directions_reject_unknown_and_blank_ids_together()
    {
        // Both bad ids must be reported in one exception, with the blank one shown as "(blank)".
        var error = Assert.Throws<ArgumentException>(() => ProposalPlanningDirections.Normalize(
            null,
            [new PlanningDirectionOptionDto { Id = "nope" }, new PlanningDirectionOptionDto { Id = " " }]));

        Assert.Contains("nope", error.Message);
        Assert.Contains("(blank)", error.Message);
    }

    [Fact]
    public void Proposal_content_language_is_trimmed_but_matched_case_sensitively()
    {
        // Padding is trimmed but case is kept, so "en-us" is rejected, and so is null.
        Assert.Equal("en-US", ProposalContentLanguage.Normalize(" en-US ", "language"));
        Assert.Throws<ArgumentException>(() => ProposalContentLanguage.Normalize("en-us", "language"));
        Assert.Throws<ArgumentException>(() => ProposalContentLanguage.Normalize(null, "language"));
    }
}

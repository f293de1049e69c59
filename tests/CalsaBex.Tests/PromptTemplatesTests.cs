/*
 * Gets the prompt provider and the Handlebars renderer from the shared host's service container
 * and checks the text they render. Quotes, ampersands, angle brackets and apostrophes in user,
 * file and candidate text must come through unescaped in both locales. Capitalised words such as
 * True and False must keep their case. The eq and not helpers must pick the right branch and print
 * as lower-case booleans.
 */
using CalsaBex.Application.Contracts.Dto.ScopeSuggestion;
using CalsaBex.ClaudeHelper.AI.Prompts;
using CalsaBex.ClaudeHelper.Prompts;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace CalsaBex.Tests;

/// <summary>The prompt templates as the host renders them: user and file text comes through as written, and the title prompt asks for the field its parser reads.</summary>
[Collection(HostCollection.Name)]
public class PromptTemplatesTests(HostFixture host)
{
    /// <summary>
    /// Mixes quotes, an ampersand, angle brackets and an apostrophe, all of which HTML escaping
    /// would change.
    /// </summary>
    private const string Text = """Say "hi" & <wave> it's x=1""";

    [Theory]
    [InlineData("en-US")]
    [InlineData("zh-CN")]
    public async Task The_prompts_carry_user_and_file_text_as_written_and_the_title_prompt_asks_for_optimizedTitle(string locale)
    {
        var prompts = host.Services.GetRequiredService<IPromptProvider>();
        var title = await prompts.GetConversationTitleOptimizationPromptAsync(Text, Text + " first", locale: locale);
        // The file tag and a path with an apostrophe must appear unchanged in the commit prompt.
        var commit = await prompts.GetAutoComposeCommitPromptAsync("<file path=\"a&b.cs\"/>", "/tmp/it's", locale);
        var convert = await prompts.GetConvertToProposalCalreroSkillPromptAsync(Text, "p1", locale);
        var scope = await prompts.GetSmartScopeSelectionPromptAsync(Text, [new ScopeCandidateDto { Kind = "repository", Id = "r&1", Name = "Tom & Jerry", Hint = "<api>" }], locale: locale);

        Assert.Contains(Text, title);
        Assert.Contains(Text + " first", title);
        Assert.Contains("optimizedTitle", title);
        Assert.Contains("<file path=\"a&b.cs\"/>", commit);
        Assert.Contains("/tmp/it's", commit);
        Assert.Contains(Text, convert);
        Assert.Contains("r&1", scope);
        Assert.Contains("Tom & Jerry", scope);
        Assert.Contains("<api>", scope);
    }

    [Fact]
    public async Task The_words_True_and_False_in_user_text_keep_their_case()
    {
        var prompts = host.Services.GetRequiredService<IPromptProvider>();
        // Capitalised True and False, alone and inside a word, must not be turned into lower-case
        // booleans.
        var title = await prompts.GetConversationTitleOptimizationPromptAsync("True or False quiz", "TrueType fonts", locale: "en-US");

        Assert.Contains("True or False quiz", title);
        Assert.Contains("TrueType fonts", title);
    }

    [Fact]
    public void Eq_and_not_as_if_conditions_render_the_branch_their_result_picks()
    {
        var renderer = host.Services.GetRequiredService<HandlebarsTemplateRenderer>();

        // With a = "x" and b = "y": eq a b is false, so the output is "different"; eq a a prints
        // "true"; not of a non-empty string is false, so the output is "set"; and not a prints
        // "false".
        var output = renderer.Render("{{#if (eq a b)}}same{{else}}different{{/if}} {{eq a a}} {{#if (not a)}}empty{{else}}set{{/if}} {{not a}}", new Dictionary<string, object?> { ["a"] = "x", ["b"] = "y" });

        Assert.Equal("different true set false", output);
    }
}

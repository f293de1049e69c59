/*
 * Tests the standard words store against a temporary project folder. A save whose group points at
 * a parent id that no group has is refused with a single "unreachable-group" diagnostic, and no
 * file is written. A hand-written YAML file with a blank tag and two metadata keys differing only
 * in case still loads, with a diagnostic.
 */
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Application.Services;
using Xunit;

namespace CalsaBex.Tests;

public sealed class ProjectStandardWordsTests : IDisposable
{
    private readonly string _root = Directory.CreateTempSubdirectory("standard-words").FullName;
    private readonly ProjectStandardWordsStore _store = new();

    public void Dispose() => Directory.Delete(_root, true);

    [Fact]
    public async Task A_save_with_a_group_under_a_missing_parent_is_refused_and_writes_nothing()
    {
        var request = new SaveProjectStandardWordsManagementRequestDto
        {
            Groups =
            [
                new ProjectStandardWordsEditableGroupDto { Id = "greetings", Label = "Greetings" },
                new ProjectStandardWordsEditableGroupDto { Id = "orphan", Label = "Orphan", ParentId = "gone" },
            ],
        };

        var refused = await Assert.ThrowsAsync<ProjectStandardWordsManagementValidationException>(
            () => _store.SaveManagementAsync(Guid.NewGuid(), _root, request));

        Assert.Equal("unreachable-group", Assert.Single(refused.Diagnostics).Code);
        // This is the same path LoadAsync reads in the other test. "Writes nothing" therefore
        // means no standard_words.yaml exists under .tallatia after the refusal.
        Assert.False(File.Exists(Path.Combine(_root, ".tallatia", "standard_words.yaml")));
    }

    [Fact]
    public async Task A_file_with_an_empty_tag_and_metadata_keys_differing_in_case_loads_with_a_diagnostic()
    {
        Directory.CreateDirectory(Path.Combine(_root, ".tallatia"));
        await File.WriteAllTextAsync(Path.Combine(_root, ".tallatia", "standard_words.yaml"),
            "groups:\n  - id: greetings\n    tags:\n      - polite\n      -\n    metadata:\n      Tone: warm\n      tone: cold\n");

        var loaded = await _store.LoadAsync(Guid.NewGuid(), _root);

        var group = Assert.Single(loaded.Groups);
        // The blank list item under tags is dropped, leaving only "polite".
        Assert.Equal(["polite"], group.Tags);
        // The first key, "Tone: warm", is kept and is found under "tone", so keys match without
        // regard to case. The second key only produces the single duplicate-metadata-key
        // diagnostic.
        Assert.Equal("warm", group.Metadata["tone"]);
        Assert.Equal("duplicate-metadata-key", Assert.Single(loaded.Diagnostics).Code);
    }
}

/*
 * Checks application services against fresh temp folders and fixed inputs. The areas covered are
 * project prompt saving and index state, configured system-managed vaults, scheduled-plan
 * occurrence cursors, session-reset scheduling from quota snapshots, shell preflight scripts and
 * image planning for prompts that are not in the catalog. Each fact builds its own services by
 * hand, with no container and no shared state, so the facts can run in any order. The preflight
 * fact launches bash, so that shell must be present on the host.
 */
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Application.Services;
using CalsaBex.Models;
using Microsoft.Extensions.Configuration;
using Xunit;

namespace CalsaBex.Tests;

public class AppProjectSessionTests
{
    [Fact]
    public async Task Project_prompt_save_indexes_the_file_a_disk_edit_makes_it_stale_and_a_stale_delete_is_refused()
    {
        // A fresh temp directory serves as the project root, so the prompt files and the index
        // written below belong to this run only.
        var root = Directory.CreateTempSubdirectory("app-prompts").FullName;
        var library = new ProjectPromptLibraryService();
        var management = new ProjectPromptManagementService(library);

        // The body is saved with front matter, and the title asserted next comes from that front
        // matter ("title: Intro" gives "Intro"), not from the file name.
        var saved = await management.SavePromptAsync(root, "intro.md", new SaveProjectPromptRequestDto { FrontMatter = "title: Intro", Body = "Hello" });
        var prompt = Assert.Single(saved.Prompts);
        Assert.Equal(("ok", "indexed", "Intro"), (saved.IndexState, prompt.IndexStatus, prompt.Title));

        // The file is changed behind the service's back, straight on disk under the
        // .tallatia/prompts folder the save wrote to, so the stored index no longer matches the
        // file.
        File.AppendAllText(Path.Combine(root, ".tallatia", "prompts", "intro.md"), "\nmore");
        Assert.Equal("stale", Assert.Single(library.Read(root).Prompts).IndexStatus);
        // The hash taken before the disk edit no longer matches the file, so the delete must fail
        // with a conflict rather than remove content the caller never saw.
        await Assert.ThrowsAsync<ProjectPromptConflictException>(() => management.DeletePromptAsync(root, "intro.md", prompt.Hash));

        // A YAML flow sequence that is never closed cannot be parsed, so reading the whole library
        // reports the index as invalid instead of throwing.
        File.WriteAllText(Path.Combine(root, ".tallatia", "prompts", "index.yaml"), "prompts: [unclosed");
        Assert.Equal("invalid", library.Read(root).IndexState);
    }

    [Fact]
    public async Task System_managed_vaults_are_registered_with_configured_folders_and_unknown_ids_are_not_managed()
    {
        var root = Directory.CreateTempSubdirectory("app-system-vaults").FullName;
        // Only DataDir and one extra folder are configured; the "logs" entry under
        // AdditionalDirectories:0 is what the later Contains assertion looks for.
        var configuration = new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?>
            {
                ["DataDir"] = Path.Combine(root, "data"),
                ["SystemManagedVaults:AdditionalDirectories:0:Id"] = "logs",
                ["SystemManagedVaults:AdditionalDirectories:0:Name"] = "Logs",
                ["SystemManagedVaults:AdditionalDirectories:0:PhysicalPath"] = Path.Combine(root, "logs"),
            })
            .Build();
        var registry = new VaultRegistryStore(configuration, TimeProvider.System);
        var service = new SystemManagedVaultService(configuration, registry);

        // The bootstrap set holds only the three built-in vaults, while the "all" call also
        // registers the configured "logs" folder.
        var bootstrap = await service.EnsureBootstrapSystemManagedVaultsAsync();
        var all = await service.EnsureAllSystemManagedVaultsAsync();

        Assert.Equal(["personaldata", "projectdata", "systempresets"], bootstrap.Select(entry => entry.Id).Order());
        Assert.Contains(all, entry => entry.Id == "logs" && entry.Type == "system-managed");
        Assert.True(Directory.Exists(service.GetPersonalDataVaultPhysicalPath()));
        // The id check trims whitespace and ignores case: " LOGS " matches the configured "logs".
        Assert.True(service.IsSystemManagedVaultId(" LOGS "));
        // An id that is not system-managed yields null rather than creating a vault.
        Assert.Null(await service.EnsureSystemManagedVaultAsync("notes"));
        Assert.EndsWith("config.yaml", (await service.EnsureFrontendConfigDirectoryAsync()).ConfigFilePath);
    }

    [Fact]
    public void Occurrence_cursor_round_trips_its_position_and_rejects_foreign_text()
    {
        var query = new ScheduledPlanOccurrenceQuery(DateTimeOffset.Parse("2026-01-01T00:00:00Z"), DateTimeOffset.Parse("2026-01-08T00:00:00Z"), "UTC");
        var position = new ScheduledPlanOccurrenceCursorPosition(query, DateTimeOffset.Parse("2026-01-02T09:00:00Z"), "plan-1", "abc");

        // Encode followed by TryDecode must give back a position equal to the original, including
        // the query window, time zone, plan id and last token.
        Assert.True(ScheduledPlanOccurrenceCursor.TryDecode(ScheduledPlanOccurrenceCursor.Encode(position), out var decoded));
        Assert.Equal(position, decoded);
        // Text that was never produced by Encode must be refused through the false return, not by
        // an exception.
        Assert.False(ScheduledPlanOccurrenceCursor.TryDecode("not-a-cursor!", out _));
    }

    /// <summary>
    /// Builds a quota snapshot with one "claude" provider holding a single "session" window that
    /// resets at resetAt; passing a past resetAt gives the expired-window case.
    /// </summary>
    private static TokenMonitorUsageSnapshotDto QuotaSnapshot(DateTimeOffset now, DateTimeOffset resetAt) => new()
    {
        Status = TokenMonitorUsageStatus.ok,
        Source = TokenMonitorUsageSource.hostHub,
        Limits = new TokenMonitorLimitsDto
        {
            UpdatedAtUtc = now,
            Providers = [new TokenMonitorLimitProviderDto { Provider = "claude", UpdatedAtUtc = now, Windows = [new TokenMonitorLimitWindowDto { Kind = "session", ResetsAtUtc = resetAt }] }]
        }
    };

    [Fact]
    public void Session_reset_anchor_adds_the_offset_to_the_window_reset_and_refuses_what_it_cannot_anchor()
    {
        var now = DateTimeOffset.Parse("2026-01-01T10:00:00Z");
        var snapshot = QuotaSnapshot(now, now.AddMinutes(30));

        // The window resets 30 minutes after now and the offset is 3, so the due time is now + 30
        // + 3 = now + 33 minutes.
        Assert.Equal(now.AddMinutes(33), ScheduledMessageResetAnchor.Resolve(snapshot, AIProviderType.ClaudeCodeCli, 3, now).DueAtUtc);
        // The same snapshot is refused for a provider type that cannot be anchored to a session
        // reset.
        Assert.Equal(ScheduledMessageResetRefusal.Unsupported, ScheduledMessageResetAnchor.Resolve(snapshot, AIProviderType.GitHubCopilot, 3, now).Refusal);
        Assert.Equal(ScheduledMessageResetRefusal.QuotaUnavailable, ScheduledMessageResetAnchor.Resolve(null, AIProviderType.ClaudeCodeCli, 3, now).Refusal);
        // A window that reset 10 minutes ago gives ResetPassed even with an offset of 5, because
        // the result would lie in the past.
        Assert.Equal(ScheduledMessageResetRefusal.ResetPassed, ScheduledMessageResetAnchor.Resolve(QuotaSnapshot(now, now.AddMinutes(-10)), AIProviderType.ClaudeCodeCli, 5, now).Refusal);
        // Only certain offsets are offered, and 2 is not one of them.
        Assert.False(ScheduledMessageResetAnchor.IsOfferedOffset(2));
    }

    [Fact]
    public async Task Plan_preflight_passes_on_exit_zero_and_reports_failure_code_output_and_missing_script()
    {
        var project = Directory.CreateTempSubdirectory("app-preflight").FullName;
        // The script prints the TALLATIA_PLAN_ID variable, so a passing run shows that the runner
        // exported the plan id from the context ("plan-7").
        File.WriteAllText(Path.Combine(project, "ok.sh"), "echo \"plan=$TALLATIA_PLAN_ID\"");
        File.WriteAllText(Path.Combine(project, "fail.sh"), "echo nope; exit 3");
        // The project folder is passed twice so that the relative script names below resolve
        // inside it; "plan-7" is the plan id the ok script echoes back.
        var context = new PlanPreflightContext("s1", project, "p1", project, "plan-7", "Nightly", "schedule");
        var runner = new PlanPreflightRunner();

        var passed = await runner.RunAsync(new PlanPreflight { Runtime = "bash", File = "ok.sh" }, context);
        var failed = await runner.RunAsync(new PlanPreflight { Runtime = "bash", File = "fail.sh" }, context);
        var missing = await runner.RunAsync(new PlanPreflight { Runtime = "bash", File = "gone.sh" }, context);

        // echo ends its line with a newline, but the expected output "plan=plan-7" has none, so
        // the runner's captured output comes back trimmed.
        Assert.Equal((true, "plan=plan-7"), (passed.Passed, passed.Output));
        // A non-zero exit gives reason "exit-code", the exit code itself (3) and whatever the
        // script printed before it exited.
        Assert.Equal((false, "exit-code", 3, "nope"), (failed.Passed, failed.Reason, failed.ExitCode, failed.Output));
        // A script file that does not exist is reported as "script-missing" rather than as a
        // failed run.
        Assert.Equal("script-missing", missing.Reason);
    }

    [Fact]
    public void Uncatalogued_prompt_is_planned_from_its_own_image_block()
    {
        var metadata = new CalsaBex.ClaudeHelper.Prompts.Models.PromptMetadata
        {
            Scenario = "review",
            Locale = "en-US",
            Description = "Reviews code",
            Image = new CalsaBex.ClaudeHelper.Prompts.Models.PromptImageDefinition { ArtStyle = "pixel" }
        };

        // The metadata has no catalog entry, so every field of the plan is taken from the metadata
        // itself.
        var plan = PromptImageCatalog.Resolve(metadata);

        // The scenario serves as both the stage style key and its label, the art style comes from
        // the image block and the description becomes the prompt direction.
        Assert.Equal(("review", "review", "pixel", "Reviews code"), (plan.StageStyleKey, plan.StageStyleLabel, plan.ArtStyle, plan.PromptDirection));
        Assert.Equal(["en-US"], plan.Locales);
    }
}

/*
 * Exercises the shared libraries against real processes, files and images. A real git binary
 * drives staging, committing and cloning. Temporary PATH folders holding shell scripts drive
 * executable resolution and CLI discovery. An in-memory HTTP handler answers for the skill
 * gallery, and a diagnostic listener captures audit records. Images built with NetVips feed the
 * AVIF converter, the hero avatar renderer and the model image preparer. xUnit builds a new
 * instance for each test, so each test works in its own _root folder, which Dispose deletes.
 */
using System.Diagnostics;
using Microsoft.Extensions.DependencyInjection;
using TallaTia.Libs.Core;
using TallaTia.Libs.Core.Audits.Services;
using TallaTia.Libs.Core.Environment;
using TallaTia.Libs.Core.Discovery;
using TallaTia.Libs.Core.Process;
using TallaTia.Libs.Core.Tools;
using TallaTia.Libs.Skills.ClawHub;
using TallaTia.Libs.Skills.Discovery;
using TallaTia.Libs.Skills.OnlineApi;
using TallaTia.Libs.Git;
using TallaTia.Libs.Imaging;
using Xunit;

namespace CalsaBex.Tests;

[Collection(HostCollection.Name)] // reads the process PATH, which the host fixture sets as it starts
public sealed class LibsTests : IDisposable
{
    /// <summary>
    /// Created per instance, so no two tests share files, and Dispose removes the whole tree.
    /// </summary>
    private readonly string _root = Directory.CreateTempSubdirectory("libs-tests-").FullName;

    /// <summary>
    /// Passed to GitClient as process environment so that committing has an author and committer
    /// even where git has no configured identity; the raw Git helper below only runs init, which
    /// needs none.
    /// </summary>
    private static readonly Dictionary<string, string> GitIdentity = new()
    {
        ["GIT_AUTHOR_NAME"] = "Test",
        ["GIT_AUTHOR_EMAIL"] = "test@example.invalid",
        ["GIT_COMMITTER_NAME"] = "Test",
        ["GIT_COMMITTER_EMAIL"] = "test@example.invalid",
    };

    public void Dispose() => Directory.Delete(_root, recursive: true);

    [Fact]
    public async Task GitClient_stages_commits_and_clones_a_real_repository()
    {
        // The origin repository is made with the git binary directly, so the client works on a
        // repository it did not create.
        var origin = Path.Combine(_root, "origin");
        Directory.CreateDirectory(origin);
        Git(origin, "init", "--quiet");
        await File.WriteAllTextAsync(Path.Combine(origin, "a.txt"), "one");
        var git = new GitClient(new GitClientOptions { EnvironmentVariables = GitIdentity });

        // The single untracked file makes the status dirty, and staging is expected to report a
        // count of 1 for it.
        var dirty = await git.GetStatusAsync(origin);
        Assert.True(dirty.Value!.HasChanges);
        Assert.Equal(1, (await git.StageAllAsync(origin)).Value);
        var commit = await git.CommitAsync(origin, "first");
        Assert.True(commit.Success, commit.Failure?.Message);
        // Accepts an abbreviated or full lowercase hex SHA of 7 to 40 characters.
        Assert.Matches("^[0-9a-f]{7,40}$", commit.Value!.CommitSha);
        Assert.False((await git.GetStatusAsync(origin)).Value!.HasChanges);

        // The first call on a fresh target must really clone, which the copied file content
        // proves; the second call on the same target must report that it reused the existing
        // repository.
        var target = Path.Combine(_root, "clone");
        var cloned = await git.EnsureCloneAsync(origin, target);
        Assert.False(cloned.Value!.ReusedExistingRepository);
        Assert.Equal("one", await File.ReadAllTextAsync(Path.Combine(target, "a.txt")));
        Assert.True((await git.EnsureCloneAsync(origin, target)).Value!.ReusedExistingRepository);
    }

    [Fact]
    public async Task GitClient_refuses_a_disallowed_protocol_and_reports_a_missing_git()
    {
        var git = new GitClient(new GitClientOptions());
        var target = Path.Combine(_root, "refused");
        // Only https is allowed here, so the file URL must be refused on its protocol before
        // anything is written: the target folder must still not exist afterwards.
        var refused = await git.EnsureCloneAsync("file:///nowhere/repo.git", target, new GitCloneOptions(["https"]));
        Assert.Equal(GitFailureCode.UnsupportedProtocol, refused.Failure!.Code);
        Assert.False(Directory.Exists(target));

        // A GitExecutablePath pointing at no file must give a GitUnavailable failure result rather
        // than an exception.
        var missing = new GitClient(new GitClientOptions { GitExecutablePath = Path.Combine(_root, "no-git") });
        Assert.Equal(GitFailureCode.GitUnavailable, (await missing.EnsureCloneAsync("https://example.invalid/r.git", target)).Failure!.Code);
    }

    [Fact]
    public void CliExecutableResolver_searches_the_supplied_PATH_for_executable_files_only()
    {
        // Both PATH folders hold a file named tool. Only the second gets execute permission; the
        // first keeps the mode WriteAllText gives it. The resolver must skip the first and return
        // a one-element list holding the second.
        var first = Directory.CreateDirectory(Path.Combine(_root, "first")).FullName;
        var second = Directory.CreateDirectory(Path.Combine(_root, "second")).FullName;
        File.WriteAllText(Path.Combine(first, "tool"), "plain file");
        File.WriteAllText(Path.Combine(second, "tool"), "#!/bin/sh");
        File.SetUnixFileMode(Path.Combine(second, "tool"), UnixFileMode.UserRead | UnixFileMode.UserExecute);
        // PATH is passed in the dictionary rather than read from the process, so the result does
        // not depend on the machine's PATH.
        var environment = new Dictionary<string, string?> { ["PATH"] = first + Path.PathSeparator + second };

        var resolver = new CliExecutableResolver();
        Assert.Equal([Path.Combine(second, "tool")], resolver.ResolveExecutablePaths("tool", environment));
        Assert.False(resolver.IsExecutableAvailable("absent-tool", environment));
    }

    [Fact]
    public async Task AddTallaTiaCore_resolves_the_runtime_environment_with_the_process_PATH_first()
    {
        // The container built by AddTallaTiaCore must resolve both the environment resolver and
        // the discovery service.
        using var provider = new ServiceCollection().AddTallaTiaCore().BuildServiceProvider();

        var environment = await provider.GetRequiredService<IRuntimeEnvironmentResolver>().ResolveAsync();

        Assert.NotNull(provider.GetRequiredService<CliDiscoveryService>());
        // Empty entries are dropped and duplicates removed; for a PATH of a::b:a this gives [a,
        // b], and the resolved PATH must begin with a then b, so anything the resolver adds comes
        // after the process entries.
        var processPath = Environment.GetEnvironmentVariable("PATH")!.Split(Path.PathSeparator, StringSplitOptions.RemoveEmptyEntries).Distinct().ToArray();
        Assert.Equal(processPath, environment["PATH"].Split(Path.PathSeparator).Take(processPath.Length));
        // HOME is expected to pass through unchanged.
        Assert.Equal(Environment.GetEnvironmentVariable("HOME"), environment["HOME"]);
    }

    [Fact]
    public async Task CliDiscoveryService_finds_a_cli_on_PATH_and_reads_its_version()
    {
        var bin = Directory.CreateDirectory(Path.Combine(_root, "bin")).FullName;
        var script = Path.Combine(bin, "fake-agent");
        // The script prints a banner only for --version and exits with 3 for anything else, so a
        // probe with the first argument list, version, fails and discovery has to fall through to
        // --version.
        File.WriteAllText(script, "#!/bin/sh\nif [ \"$1\" = \"--version\" ]; then echo \"fake-agent v1.4.2-beta.1 (build)\"; else exit 3; fi\n");
        File.SetUnixFileMode(script, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        // The first candidate name does not exist on the PATH, so the search has to go on to the
        // second.
        var descriptor = new CliInstallDescriptor("Fake", ["missing-agent", "fake-agent"], [["version"], ["--version"]], []);
        var discovery = new CliDiscoveryService(new CliExecutableResolver(), new CliProcessManager());

        // The configured path names a missing file, so discovery must fall back to searching PATH,
        // which the Source value PathSearch confirms.
        var result = await discovery.DiscoverAsync(descriptor, new CliDiscoveryOptions
        {
            ConfiguredExecutablePath = Path.Combine(bin, "absent"),
            EnvironmentVariables = new Dictionary<string, string?> { ["PATH"] = bin + Path.PathSeparator + "/bin" },
        });

        // The version is expected to be taken out of the banner fake-agent v1.4.2-beta.1 (build)
        // as 1.4.2-beta.1, without the name, the leading v or the trailing note.
        Assert.Equal((script, CliDiscoverySource.PathSearch, "1.4.2-beta.1"), (result.ResolvedPath, result.Source, result.Version));
        // Probed locations are listed in the order tried: the configured path, then each candidate
        // name up to the one found.
        Assert.Equal([Path.Combine(bin, "absent"), "missing-agent", "fake-agent"], result.ProbedLocations);
    }

    [Fact]
    public void SkillFolderScanner_lists_skill_folders_and_checks_their_front_matter()
    {
        // Writes a SKILL.md with the given text into a new folder of that name under _root.
        void Skill(string slug, string text)
        {
            Directory.CreateDirectory(Path.Combine(_root, slug));
            File.WriteAllText(Path.Combine(_root, slug, "SKILL.md"), text);
        }

        // Four folders are set up: one with front matter holding name and description, one without
        // front matter, one hidden by a leading dot and one with no SKILL.md. Only the first two
        // are expected back, ordered by slug so that a-plain comes before b-ready despite creation
        // order, and only b-ready counts as loadable.
        Skill("b-ready", "---\nname: Ready\ndescription: Does a thing\n---\n# Body");
        Skill("a-plain", "# No front matter");
        Skill(".hidden", "---\nname: Hidden\ndescription: x\n---");
        Directory.CreateDirectory(Path.Combine(_root, "not-a-skill"));
        var scanner = new SkillFolderScanner();

        var result = scanner.Scan(_root);

        Assert.True(result.Succeeded);
        Assert.Equal([("a-plain", false), ("b-ready", true)], result.Skills.Select(skill => (skill.Slug, skill.IsLoadable)));
        // A missing root folder is reported through Failure rather than thrown.
        Assert.Equal(SkillFolderScanFailure.FolderNotFound, scanner.Scan(Path.Combine(_root, "absent")).Failure);
    }

    [Fact]
    public async Task AddTallaTiaSkills_aims_the_gallery_client_at_the_configured_host_and_keeps_the_asked_sources()
    {
        // Set by the stub handler to the URI the client actually requested.
        Uri? asked = null;
        var services = new ServiceCollection();
        services.AddTallaTiaSkills(options => options.BaseAddress = "http://gallery.test/root");
        // Registering the same typed client again adds a primary handler, so the search never
        // reaches the network while the base address from AddTallaTiaSkills still applies.
        services.AddHttpClient<ClawHubClient>().ConfigurePrimaryHttpMessageHandler(() => new Answer(request =>
        {
            asked = request.RequestUri;
            // One of the three returned skills comes from a source that was not asked for, and the
            // client must drop it.
            return """{"skills":[{"slug":"pdf","source":"info.sh"},{"slug":"other","source":"elsewhere"},{"slug":"pdf2","source":"skills.ro"}]}""";
        }));
        var client = services.BuildServiceProvider().GetRequiredService<ClawHubClient>();

        // The query has surrounding spaces, which must be trimmed before it goes into the URL.
        // Each source must become its own source parameter in the given order, and the base path
        // segment must be kept ahead of the API path.
        var skills = await client.SearchAsync(" pdf ", [ClawHubClient.SourceInfoSh, ClawHubClient.SourceSkillsRo], limit: 5);

        Assert.Equal("http://gallery.test/root/api/v1/skills/search?q=pdf&source=info.sh&source=skills.ro&limit=5", asked!.AbsoluteUri);
        Assert.Equal(["pdf", "pdf2"], skills.Select(skill => skill.Slug));
        // With no base address configured, a search must throw InvalidOperationException.
        var unset = new ServiceCollection().AddTallaTiaSkills().BuildServiceProvider().GetRequiredService<ClawHubClient>();
        await Assert.ThrowsAsync<InvalidOperationException>(() => unset.SearchAsync("x"));
    }

    /// <summary>
    /// Answers every request with status 200 and the JSON the callback returns, after letting the
    /// callback see the request.
    /// </summary>
    private sealed class Answer(Func<HttpRequestMessage, string> respond) : HttpMessageHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            => Task.FromResult(new HttpResponseMessage(System.Net.HttpStatusCode.OK)
            {
                Content = new StringContent(respond(request), System.Text.Encoding.UTF8, "application/json"),
            });
    }

    [Fact]
    public void ToolKindClassifier_prefers_mcp_names_then_the_reported_kind_then_the_tool_name_then_the_input()
    {
        // A tool name of the form mcp__server__tool wins over the reported kind read, giving kind
        // mcp and server github.
        Assert.Equal(new ToolKindResolution("mcp", "github"), ToolKindClassifier.Resolve("read", "mcp__github__list_issues", null));
        // The reported kind Switch-Mode normalizes to switch_mode and wins over the tool name
        // Bash.
        Assert.Equal(new ToolKindResolution("switch_mode", null), ToolKindClassifier.Resolve("Switch-Mode", "Bash", null));
        // With no reported kind, the tool name Bash gives execute; the empty input adds nothing.
        Assert.Equal(new ToolKindResolution("execute", null), ToolKindClassifier.Resolve(null, "Bash", "{}"));
        // With an unrecognised tool name, an input holding a url field is expected to classify as
        // fetch.
        Assert.Equal(new ToolKindResolution("fetch", null), ToolKindClassifier.Resolve(null, "custom", """{"url":"https://example.invalid"}"""));
        // Kinds outside the known set normalize to other.
        Assert.Equal("other", ToolKinds.Normalize("something-else"));
    }

    [Fact]
    public async Task AuditStreamMessage_writes_an_audit_record_and_hands_a_failure_to_its_handler()
    {
        var records = new List<AuditStreamRecord>();
        // AllListeners reports every listener, both existing ones and those created later. Only
        // the listener whose name matches the audit DiagnosticName is subscribed, and each payload
        // it emits is cast to AuditStreamRecord and collected. The subscription is disposed when
        // the test ends.
        using var subscription = DiagnosticListener.AllListeners.Subscribe(new Observer<DiagnosticListener>(listener =>
        {
            if (listener.Name == AuditStreamMessage<string, string>.DiagnosticName)
            {
                listener.Subscribe(new Observer<KeyValuePair<string, object?>>(pair => records.Add((AuditStreamRecord)pair.Value!)));
            }
        }));
        var id = Guid.NewGuid();

        // Success path: pipelineUsage adds a Raw usage entry, processLogic adds the message
        // entity, onReturnLogic yields stored, and processException would only pass the result
        // through.
        var stored = await AuditStreamMessage<string, string>.SaveAndEmitAsync(
            id, "assistant",
            processException: (_, _, _, _, result) => ValueTask.FromResult(result),
            pipelineUsage: manager => manager.Add("Raw", "payload"),
            processLogic: manager => Task.FromResult(manager.UsageEntities.TryAdd("message", "entity")),
            onReturnLogic: _ => ValueTask.FromResult("stored"));
        // Failure path: onReturnLogic throws, and processException formats the exception message
        // with its fourth argument. The expected emit:True shows that this flag is true once
        // processLogic has returned true.
        var failed = await AuditStreamMessage<string, string>.SaveAndEmitAsync(
            id, "assistant",
            processException: (exception, _, _, storedFlag, _) => ValueTask.FromResult<string?>($"{exception.Message}:{storedFlag}"),
            pipelineUsage: null,
            processLogic: _ => Task.FromResult(true),
            onReturnLogic: _ => throw new InvalidOperationException("emit"));

        Assert.Equal(("stored", "emit:True"), (stored, failed));
        // Exactly one failure-free record with this message id may exist, the one from the success
        // path, so the failure path must not add a second one.
        var record = Assert.Single(records, r => r.Failure is null && Equals(r.MessageId, id));
        // The record carries the entity added by processLogic, the Raw usage added by
        // pipelineUsage and a stored flag of true.
        Assert.Equal(("entity", "payload", true), (record.Entity, record.Usage["Raw"], record.Stored));
    }

    /// <summary>
    /// Adapts a delegate to IObserver for the listener subscriptions; completion and errors are
    /// ignored.
    /// </summary>
    private sealed class Observer<T>(Action<T> onNext) : IObserver<T>
    {
        public void OnCompleted() { }
        public void OnError(Exception error) { }
        public void OnNext(T value) => onNext(value);
    }

    [Fact]
    public async Task AvifConverter_encodes_a_png_to_a_resized_avif()
    {
        // Stops at once with the runtime's own reason when the native codec cannot load, so later
        // failures are not mistaken for encoding errors.
        Assert.True(AvifRuntime.Probe().IsAvailable, AvifRuntime.Probe().UnavailableReason);
        using var image = NetVips.Image.Black(40, 20, 3);
        var png = image.PngsaveBuffer();
        var converter = new AvifConverter(new AvifConverterOptions());

        // Fitting 40x20 into 10x10 keeps the 2:1 ratio: the scale is 10/40 = 0.25, giving 10x5.
        var result = await converter.ConvertAsync(png, new AvifConversionOptions
        {
            Resize = new AvifResize(AvifResizeMode.Fit, 10, 10)
        });

        Assert.Equal(AvifSourceFormat.Png, result.SourceFormat);
        Assert.Equal((10, 5), (result.OutputWidth, result.OutputHeight));
        // In an AVIF file, bytes 4 to 11 hold the ftyp box type followed by the avif brand.
        Assert.Equal("ftypavif", System.Text.Encoding.ASCII.GetString(result.Data, 4, 8));
    }

    [Fact]
    public async Task AvifConverter_failures_carry_their_error_codes()
    {
        // Caps of 64 input bytes and 100 pixels keep the error cases small.
        var converter = new AvifConverter(new AvifConverterOptions { MaxInputBytes = 64, MaxInputPixels = 100 });
        async Task<AvifErrorCode> CodeOf(Func<Task> action) => (await Assert.ThrowsAsync<AvifConversionException>(action)).ErrorCode;

        Assert.Equal(AvifErrorCode.UnsupportedSourceFormat, await CodeOf(() => converter.ConvertAsync("not an image"u8.ToArray())));
        // The 65 zero bytes are over the 64-byte cap and are not an image either; the expected
        // code shows the size check comes before format detection.
        Assert.Equal(AvifErrorCode.SourceTooLarge, await CodeOf(() => converter.ConvertAsync(new byte[65])));
        // Quality 0 must be rejected as invalid options even though the 8 bytes are no image, so
        // options are expected to be checked before the format.
        Assert.Equal(AvifErrorCode.InvalidOptions, await CodeOf(() => converter.ConvertAsync(new byte[8], new AvifConversionOptions { Quality = 0 })));

        // 11x10 is 110 pixels, just over the 100-pixel cap. The large converter sets only the
        // pixel cap, so the PNG file is not bound by the 64-byte limit.
        using var image = NetVips.Image.Black(11, 10, 3);
        var source = Path.Combine(_root, "big.png");
        await File.WriteAllBytesAsync(source, image.PngsaveBuffer());
        var large = new AvifConverter(new AvifConverterOptions { MaxInputPixels = 100 });
        Assert.Equal(AvifErrorCode.DimensionsTooLarge, await CodeOf(() => large.ConvertFileAsync(source, Path.Combine(_root, "out.avif"))));
        var existing = Path.Combine(_root, "existing.avif");
        await File.WriteAllBytesAsync(existing, [1]);
        // An existing destination must be refused and left holding its single byte, and the
        // earlier oversized run must not have created its output file.
        Assert.Equal(AvifErrorCode.DestinationExists, await CodeOf(() => large.ConvertFileAsync(source, existing)));
        Assert.Equal([1], await File.ReadAllBytesAsync(existing));
        Assert.False(File.Exists(Path.Combine(_root, "out.avif")));
    }

    [Fact]
    public async Task HeroAvatarAvifRenderer_renders_published_sizes_as_square_avifs_and_maps_failures()
    {
        // A non-square 80x40 source checks that the rendered avatar still comes out square.
        using var image = NetVips.Image.Black(80, 40, 3);
        var source = Path.Combine(_root, "avatar.png");
        await File.WriteAllBytesAsync(source, image.PngsaveBuffer());
        var renderer = new CalsaBex.Application.HeroAvatarAvifRenderer(
            new AvifConverter(new AvifConverterOptions()),
            Microsoft.Extensions.Logging.Abstractions.NullLogger<CalsaBex.Application.HeroAvatarAvifRenderer>.Instance);
        var output = Path.Combine(_root, CalsaBex.Application.HeroAvatarFormat.BuildSizeFileName(64));

        await renderer.RenderAsync(source, output, 64, CancellationToken.None);

        using var rendered = NetVips.Image.NewFromFile(output);
        Assert.Equal((64, 64), (rendered.Width, rendered.Height));
        // 100 is not a published hero size, so no encoding profile exists for it.
        Assert.Throws<ArgumentOutOfRangeException>(() => CalsaBex.Application.AvifEncodingProfiles.ForHeroSize(100));
        await File.WriteAllTextAsync(Path.Combine(_root, "bad.png"), "not an image");
        // A converter failure on a file that is not an image must surface from the renderer as
        // UserFriendlyException.
        await Assert.ThrowsAsync<Volo.Abp.UserFriendlyException>(
            () => renderer.RenderAsync(Path.Combine(_root, "bad.png"), Path.Combine(_root, "bad.avif"), 64, CancellationToken.None));
        // NativeRuntimeUnavailable must map to a BusinessException carrying the AvifUnavailable
        // code.
        var unavailable = CalsaBex.Application.AvifErrorMapping.ToSessionException(
            new AvifConversionException(AvifErrorCode.NativeRuntimeUnavailable, "no codec"));
        Assert.Equal(CalsaBex.DomainServices.SessionBackgroundImageErrorCodes.AvifUnavailable, ((Volo.Abp.BusinessException)unavailable).Code);
    }

    [Fact]
    public async Task ModelImagePreparer_passes_fitting_images_and_reduces_oversized_ones()
    {
        using var small = NetVips.Image.Black(20, 10, 3);
        using var large = NetVips.Image.Black(300, 100, 3);
        var preparer = new ModelImagePreparer(1);
        // Only MaxDimension is limited. The 20x10 image fits and is passed through as PNG.
        var limits = new ModelImageLimits { MaxDimension = 100 };

        var passed = await preparer.PrepareAsync(small.PngsaveBuffer(), limits);
        // The 300x100 image is over 100 on its long side, so it is re-encoded as JPEG at a scale
        // of 100/300, which gives 100x33 (33.3 becomes 33).
        var reduced = await preparer.PrepareAsync(large.PngsaveBuffer(), limits);
        var refused = await preparer.PrepareAsync("not an image"u8.ToArray(), limits);

        Assert.Equal((ModelImageOutcome.PassedThrough, "image/png"), (passed.Outcome, passed.MediaType));
        Assert.Equal((ModelImageOutcome.Reduced, "image/jpeg"), (reduced.Outcome, reduced.MediaType));
        using var decoded = NetVips.Image.NewFromBuffer(reduced.Bytes.ToArray());
        Assert.Equal((100, 33), (decoded.Width, decoded.Height));
        // Bytes that cannot be decoded give an unusable result rather than an exception.
        Assert.False(refused.IsUsable);
    }

    /// <summary>
    /// Adds arguments through ArgumentList so each one reaches git unsplit, waits for the process
    /// to exit and fails the test on any non-zero exit code.
    /// </summary>
    private static void Git(string directory, params string[] arguments)
    {
        var start = new ProcessStartInfo("git") { WorkingDirectory = directory };
        foreach (var argument in arguments)
        {
            start.ArgumentList.Add(argument);
        }

        using var process = Process.Start(start)!;
        process.WaitForExit();
        Assert.Equal(0, process.ExitCode);
    }
}

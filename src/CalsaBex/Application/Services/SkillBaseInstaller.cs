/*
 * Installs one gallery skill into a user-registered local skills base. InstallAsync first runs
 * ValidateAsync to check the base, the slug and the lock file. It then emits a started event and
 * runs the managed add command in a fresh temporary workspace, forwarding its progress as stream
 * events. PublishAsync then requires exactly one loadable skill in that workspace and copies it,
 * within file and byte limits, into a hidden dot-prefixed folder inside the base. That copy is
 * hashed, renamed to its slug and recorded with the lock store. Expected failures come back as
 * result DTOs, and the staging and hidden folders are removed in finally blocks whatever the
 * outcome.
 */
using System.Text.RegularExpressions;
using TallaTia.Libs.Skills.Discovery;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Application.Services;

/// <summary>
/// Copies one installed skill folder into another local skills base with <c>.NET</c> file I/O.
/// </summary>
/// <remarks>
/// This type mutates user-selected local folders and records a lock entry.
/// It deliberately does not run a package manager inside the final skills base.
/// </remarks>
public sealed class SkillBaseInstaller
{
    /// <summary>
    /// Relative folder under the staging workspace that PublishAsync scans for the skill the
    /// command produced; nothing outside it is published.
    /// </summary>
    internal const string StagedSkillsDirectory = ".claude/skills";

    private const string MessageBaseNotFound = "The skills base was not found.";
    private const string MessageBasesUnreadable = "The skills base list could not be read. Nothing was changed.";
    private const string MessageBaseUnavailable = "The skills base is unavailable. Check that its folder still exists and can be read.";
    private const string MessageInvalidSlug = "This skill name cannot be used as a folder name in a skills base.";
    private const string MessageBuiltInSlug = "This name is reserved by a built-in skill.";
    private const string MessageLockUnreadable = "The skills base lock file could not be read. Nothing was changed; repair or remove skills-base.lock.json and try again.";
    private const string MessageNotValid = "The downloaded skill is not valid. Nothing was added to the skills base.";
    private const string MessageTooLarge = "The downloaded skill is too large for a skills base. Nothing was added.";
    private const string MessageWriteFailed = "The skill could not be written to the skills base. Nothing was added.";
    private const string MessageNotRecorded = "The skill was copied but could not be recorded in skills-base.lock.json. The new folder was removed.";
    private const string MessageSucceeded = "The skill was copied into the skills base. It is not installed for any agent.";

    /// <summary>
    /// The count is checked after each increment, so the 500th file is accepted and the 501st
    /// rejects the whole copy.
    /// </summary>
    private const int MaximumFiles = 500;
    /// <summary>
    /// 20 × 1024 × 1024 bytes, summed over every copied file, with a linked file counted at its
    /// target's length.
    /// </summary>
    private const long MaximumBytes = 20971520L;

    /// <summary>
    /// Allows 1 to 64 characters that start with a letter or digit. "my-skill.v2" matches, while
    /// ".hidden", "a/b" and "" do not. Because no slug can start with a dot, none can clash with
    /// the hidden installing folder names.
    /// </summary>
    private static readonly Regex SlugPattern =
        new("^[A-Za-z0-9][A-Za-z0-9._-]{0,63}$", RegexOptions.CultureInvariant);

    private readonly IUserSkillBaseStore baseStore;
    private readonly ISkillFolderScanner scanner;
    private readonly IBuiltInSkillCatalog builtInSkillCatalog;
    private readonly IManagedSkillsCommandRunner commandRunner;
    private readonly SkillBaseLockStore lockStore;
    private readonly IOptions<SkillInstallServiceOptions> options;
    private readonly ILogger<SkillBaseInstaller> logger;

    public SkillBaseInstaller(
        IUserSkillBaseStore baseStore,
        ISkillFolderScanner scanner,
        IBuiltInSkillCatalog builtInSkillCatalog,
        IManagedSkillsCommandRunner commandRunner,
        SkillBaseLockStore lockStore,
        IOptions<SkillInstallServiceOptions> options,
        ILogger<SkillBaseInstaller> logger)
    {
        this.baseStore = baseStore;
        this.scanner = scanner;
        this.builtInSkillCatalog = builtInSkillCatalog;
        this.commandRunner = commandRunner;
        this.lockStore = lockStore;
        this.options = options;
        this.logger = logger;
    }

    /// <summary>
    /// Runs a registry add-plan, accepts only a one-skill result, and publishes that folder through a staging directory.
    /// </summary>
    public async Task<InstallSkillResultDto> InstallAsync(
        NormalizedSkillInstallRequest request,
        string skillBaseId,
        IReadOnlyDictionary<string, string> environment,
        Func<InstallSkillStreamEventDto, CancellationToken, Task> onEventAsync,
        CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(request);
        ArgumentNullException.ThrowIfNull(environment);

        (UserSkillBaseRecord? record, var settingsFailure) = await this.ValidateAsync(request, skillBaseId, cancellationToken);
        // ValidateAsync returns either a record or a failure; the not-found fallback only covers
        // the case where both come back null.
        if (settingsFailure is not null || record is null)
        {
            return settingsFailure ?? Result(
                request,
                HeroAgentCliInstallStatus.Failed,
                MessageBaseNotFound,
                "Skills base id is not registered.");
        }

        // The started event is sent only after validation passes, so a rejected request emits no
        // stream events from this method.
        await SkillInstallService.EmitEventAsync(
            SkillInstallService.CreateStreamEvent(
                "started",
                Result(
                    request,
                    HeroAgentCliInstallStatus.Running,
                    "Fetching the skill for the skills base. Live progress will appear here as output arrives.",
                    "Skills base install started."),
                latestLine: null),
            onEventAsync,
            cancellationToken);

        // Each call gets its own folder, named from a GUID in "N" format (32 hex digits), so
        // concurrent installs never share command output and nothing is written into the skills
        // base until publishing.
        var stagePath = Path.Combine(Path.GetTempPath(), $"calrero-skill-stage-{Guid.NewGuid():N}");
        Directory.CreateDirectory(stagePath);
        try
        {
            // The progress callback turns each report into a "progress" event with Running status,
            // choosing the user message by IsError and carrying the report's latest line.
            var commandResult = await this.commandRunner.ExecuteAsync(
                new ManagedSkillsCommandExecutionRequest(
                    [
                        "add",
                        request.InstallReference,
                        "-y",
                        // Copy mode avoids symbolic links into temporary command output on every operating system.
                        "--copy",
                        "--agent",
                        "claude-code"
                    ],
                    environment,
                    this.options.Value.InstallTimeout,
                    this.options.Value.MaxCapturedOutputCharacters,
                    (progress, progressCancellationToken) => SkillInstallService.EmitEventAsync(
                        SkillInstallService.CreateStreamEvent(
                            "progress",
                            Result(
                                request,
                                HeroAgentCliInstallStatus.Running,
                                progress.IsError
                                    ? "The installer reported an issue. Live diagnostics are updating below."
                                    : "The installer is still running. Live progress is updating below.",
                                progress.Diagnostics),
                            progress.LatestLine),
                        onEventAsync,
                        progressCancellationToken),
                    Workspace: stagePath),
                cancellationToken);

            if (!commandResult.Started)
            {
                return Result(
                    request,
                    HeroAgentCliInstallStatus.Failed,
                    "Unable to start the managed install command.",
                    commandResult.StartErrorMessage);
            }

            // Timeout is tested before the exit code, so a timed-out run reports the timeout
            // rather than whatever exit code it left behind.
            if (commandResult.TimedOut)
            {
                return Result(
                    request,
                    HeroAgentCliInstallStatus.Failed,
                    "The install command timed out. Check network access and package-manager health, then try again.",
                    $"Install command timed out after {this.options.Value.InstallTimeout}.");
            }

            if (commandResult.ExitCode != 0)
            {
                return Result(
                    request,
                    HeroAgentCliInstallStatus.Failed,
                    "The install command failed. Review the latest diagnostics and retry when ready.",
                    commandResult.Diagnostics);
            }

            // Publishing runs inside the try so the staged files still exist; the finally deletes
            // them only after the copy is done.
            return await this.PublishAsync(request, record, stagePath, cancellationToken);
        }
        finally
        {
            // A failed cleanup is only logged and never changes the returned result.
            TryDeleteDirectory(stagePath, "the staging directory");
        }
    }

    /// <summary>
    /// Checks run in a fixed order: settings readable, base registered, base scannable, slug valid,
    /// slug not built in, destination free, lock readable. The first failure wins and is returned
    /// as (null, failure).
    /// </summary>
    private async Task<(UserSkillBaseRecord? Record, InstallSkillResultDto? Failure)> ValidateAsync(
        NormalizedSkillInstallRequest request, string skillBaseId, CancellationToken cancellationToken)
    {
        UserSkillBaseSettings settings;
        try
        {
            settings = await this.baseStore.LoadAsync(cancellationToken);
        }
        catch (UserSkillBaseStoreUnreadableException exception)
        {
            this.logger.LogWarning(exception, "Skills base settings could not be read for a gallery install.");
            return (null, Result(
                request,
                HeroAgentCliInstallStatus.Failed,
                MessageBasesUnreadable,
                "The skill base settings file could not be parsed."));
        }

        // A blank id never matches; ids are compared ordinally, so case matters.
        var record = string.IsNullOrWhiteSpace(skillBaseId)
            ? null
            : settings.Bases.FirstOrDefault(candidate => string.Equals(candidate.Id, skillBaseId, StringComparison.Ordinal));
        if (record is null)
        {
            return (null, Result(
                request,
                HeroAgentCliInstallStatus.Failed,
                MessageBaseNotFound,
                "Skills base id is not registered."));
        }

        var inventory = this.scanner.Scan(record.Path, cancellationToken);
        if (!inventory.Succeeded)
        {
            return (null, Result(
                request,
                HeroAgentCliInstallStatus.Failed,
                MessageBaseUnavailable,
                $"Skills base scan failed: {inventory.Failure}."));
        }

        // This check uses the requested slug before any download. PublishAsync repeats it with the
        // staged folder name, which may differ.
        var slug = request.SkillSlug.Trim();
        if (!SlugPattern.IsMatch(slug))
        {
            return (null, Result(
                request,
                HeroAgentCliInstallStatus.InvalidRequest,
                MessageInvalidSlug,
                $"Slug '{slug}' does not match the folder-name pattern."));
        }

        if (this.IsBuiltInSlug(slug))
        {
            return (null, Result(
                request,
                HeroAgentCliInstallStatus.InvalidRequest,
                MessageBuiltInSlug,
                "The slug belongs to a built-in skill."));
        }

        if (DestinationExists(Path.Combine(record.Path, slug)))
        {
            return (null, AlreadyInstalled(request, record, slug));
        }

        try
        {
            // The entries are discarded. Reading the lock now means an unreadable lock stops the
            // install before the network command runs, instead of after a folder has been copied.
            _ = await this.lockStore.ReadAsync(record.Path, cancellationToken);
        }
        catch (Exception exception) when (exception is InvalidDataException or IOException or UnauthorizedAccessException)
        {
            this.logger.LogWarning(exception, "The skills base lock file could not be read; the gallery install was not started.");
            return (null, Result(
                request,
                HeroAgentCliInstallStatus.Failed,
                MessageLockUnreadable,
                "skills-base.lock.json is not a readable version 1 lock."));
        }

        return (record, null);
    }

    private async Task<InstallSkillResultDto> PublishAsync(
        NormalizedSkillInstallRequest request,
        UserSkillBaseRecord record,
        string stagePath,
        CancellationToken cancellationToken)
    {
        // A failed scan, zero skills, two or more skills, or a single unloadable skill are all
        // refused with the same user message.
        var stageInventory = await this.scanner.ScanAsync(
            Path.Combine(stagePath, StagedSkillsDirectory),
            cancellationToken);
        if (!stageInventory.Succeeded || stageInventory.Skills.Count != 1 || !stageInventory.Skills[0].IsLoadable)
        {
            return Result(
                request,
                HeroAgentCliInstallStatus.Failed,
                MessageNotValid,
                $"Expected exactly one ready skill; found {stageInventory.Skills.Count} (scan failure: {stageInventory.Failure?.ToString() ?? "none"}).");
        }

        var source = stageInventory.Skills[0];
        // The published name comes from the staged folder, not the request, so it is validated
        // again here.
        var slug = source.Slug;
        if (!SlugPattern.IsMatch(slug))
        {
            return Result(
                request,
                HeroAgentCliInstallStatus.Failed,
                MessageNotValid,
                "The staged folder name does not match the folder-name pattern.");
        }

        if (this.IsBuiltInSlug(slug))
        {
            return Result(
                request,
                HeroAgentCliInstallStatus.InvalidRequest,
                MessageBuiltInSlug,
                "The staged folder name belongs to a built-in skill.");
        }

        var destination = Path.Combine(record.Path, slug);
        if (DestinationExists(destination))
        {
            return AlreadyInstalled(request, record, slug);
        }

        // For example ".my-skill.installing-" plus 32 hex digits. The leading dot keeps it outside
        // the slug pattern, and the GUID keeps parallel installs apart.
        var hidden = Path.Combine(record.Path, $".{slug}.installing-{Guid.NewGuid():N}");

        try
        {
            string contentHash;
            try
            {
                // The partial copy left by a rejection or I/O error is removed by the outer
                // finally.
                CopySkillFolder(source.Path, hidden);
            }
            catch (SkillCopyRejectedException exception)
            {
                this.logger.LogWarning(
                    "A gallery skill was refused for a skills base: {Reason}",
                    exception.Message);
                return Result(
                    request,
                    HeroAgentCliInstallStatus.Failed,
                    exception.TooLarge ? MessageTooLarge : MessageNotValid,
                    exception.Message);
            }
            catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
            {
                this.logger.LogWarning(exception, "A gallery skill could not be copied into a skills base.");
                return Result(
                    request,
                    HeroAgentCliInstallStatus.Failed,
                    MessageWriteFailed,
                    "Copying the staged folder failed.");
            }

            // The hash is taken from the hidden copy before the rename, so it describes exactly
            // the files that get published.
            contentHash = SkillBaseLockStore.ComputeContentHash(hidden);

            try
            {
                // The rename happens inside the same base folder, so the skill appears under its
                // slug in one step. Only an IOException raised while the destination exists is
                // treated as a lost race; any other failure propagates.
                Directory.Move(hidden, destination);
            }
            catch (IOException) when (DestinationExists(destination))
            {
                // A same-name folder can only appear here in a race; never merge.
                return AlreadyInstalled(request, record, slug);
            }

            var entry = new SkillBaseLockEntry(
                slug,
                request.Version,
                RepositoryOf(request.InstallReference),
                SourceRef: null,
                SourcePath: null,
                contentHash,
                request.SkillId,
                request.InstallReference,
                DateTimeOffset.UtcNow);
            // Any exception here, cancellation included, undoes the publish by deleting the
            // renamed folder, so the base never keeps a skill the lock does not record.
            try
            {
                await this.lockStore.UpsertAsync(record.Path, entry, cancellationToken);
            }
            catch (Exception exception)
            {
                this.logger.LogWarning(
                    exception,
                    "A copied skill could not be recorded; removing the folder this install created.");
                TryDeleteDirectory(destination, "the copied skill folder after a failed lock write");
                return Result(
                    request,
                    HeroAgentCliInstallStatus.Failed,
                    MessageNotRecorded,
                    "skills-base.lock.json could not be written.");
            }

            return Result(
                request,
                HeroAgentCliInstallStatus.Succeeded,
                MessageSucceeded);
        }
        finally
        {
            // After a successful rename the hidden path no longer exists and this does nothing;
            // otherwise it clears a partial copy.
            TryDeleteDirectory(hidden, "the hidden installing folder");
        }
    }

    /// <summary>
    /// Both paths are made absolute so that root detection and link containment in CopyDirectory
    /// compare like with like; one CopyCounts instance is shared by the whole recursion.
    /// </summary>
    private static void CopySkillFolder(string source, string target)
    {
        var sourceRoot = Path.GetFullPath(source);
        var counts = new CopyCounts();
        Directory.CreateDirectory(target);
        CopyDirectory(sourceRoot, sourceRoot, Path.GetFullPath(target), counts);
    }

    private static void CopyDirectory(string sourceRoot, string sourceDirectory, string targetDirectory, CopyCounts counts)
    {
        // Exclusions apply only to top-level entries, so a nested folder named ".claude" is still
        // copied.
        var isRoot = string.Equals(sourceDirectory, sourceRoot, StringComparison.Ordinal);
        foreach (var entry in new DirectoryInfo(sourceDirectory).EnumerateFileSystemInfos())
        {
            if (isRoot && IsExcludedRootEntry(entry.Name))
            {
                continue;
            }

            var destinationPath = Path.Combine(targetDirectory, entry.Name);

            // Linked folders are refused rather than followed.
            if (entry.LinkTarget is not null && entry is DirectoryInfo)
            {
                throw new SkillCopyRejectedException("A linked folder inside the skill is not allowed.", tooLarge: false);
            }

            if (entry is DirectoryInfo sourceSubdirectory)
            {
                Directory.CreateDirectory(destinationPath);
                CopyDirectory(sourceRoot, sourceSubdirectory.FullName, destinationPath, counts);
                continue;
            }

            var file = (FileInfo)entry;
            var effectivePath = file.FullName;
            if (file.LinkTarget is not null)
            {
                // The link is followed to its final target, which must be an existing file that
                // IsSameOrInside places under the source root; a link to a folder also fails this
                // test.
                if (file.ResolveLinkTarget(returnFinalTarget: true) is not FileInfo resolved
                    || !UserSkillBaseService.IsSameOrInside(resolved.FullName, sourceRoot))
                {
                    throw new SkillCopyRejectedException("A link inside the skill points outside it.", tooLarge: false);
                }

                // A link to a file inside the skill is copied as the file it names, and counts as it.
                effectivePath = resolved.FullName;
            }

            // Limits are checked before copying each file, so an over-limit file is never written.
            counts.Files++;
            counts.Bytes += new FileInfo(effectivePath).Length;
            if (counts.Files > MaximumFiles
                || counts.Bytes > MaximumBytes)
            {
                throw new SkillCopyRejectedException("The skill exceeds the folder size limits.", tooLarge: true);
            }

            // With overwrite off, a name clash in the target throws IOException, which
            // PublishAsync reports as a write failure.
            File.Copy(effectivePath, destinationPath, overwrite: false);
        }
    }

    // Root entries the command itself writes; they never ship inside a skill.
    private static bool IsExcludedRootEntry(string name) =>
        name is "skills-lock.json" or "tallatia-skill.json" or ".claude" or ".agents";

    /// <summary>
    /// The comparison ignores case, so "Foo" is refused when a built-in skill is named "foo".
    /// </summary>
    private bool IsBuiltInSlug(string slug) =>
        this.builtInSkillCatalog.GetSkills().Any(skill => string.Equals(skill.Slug, slug, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// A plain file with the slug's name also blocks the install, because the rename could not put
    /// a folder there.
    /// </summary>
    private static bool DestinationExists(string path) =>
        Directory.Exists(path) || File.Exists(path);

    private static string RepositoryOf(string installReference)
    {
        var separator = installReference.LastIndexOf('@');
        return separator > 0 ? installReference[..separator] : installReference;
    }

    /// <summary>
    /// Only I/O and access errors are swallowed and logged; other exceptions still propagate to the
    /// caller.
    /// </summary>
    private void TryDeleteDirectory(string path, string purpose)
    {
        try
        {
            if (Directory.Exists(path))
            {
                Directory.Delete(path, recursive: true);
            }
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            this.logger.LogWarning(exception, "Could not remove {Purpose}. The install result is unchanged.", purpose);
        }
    }

    /// <summary>
    /// The message names the base by its label and states that the existing folder was not touched,
    /// since installs never merge into an existing folder.
    /// </summary>
    private static InstallSkillResultDto AlreadyInstalled(
        NormalizedSkillInstallRequest request,
        UserSkillBaseRecord record,
        string slug) => Result(
        request,
        HeroAgentCliInstallStatus.AlreadyInstalled,
        $"The skills base \"{record.Label}\" already has a skill named \"{slug}\". The existing folder was left unchanged.",
        "Destination folder already exists.");

    /// <summary>
    /// Every result echoes the request's identifying fields, including the untrimmed SkillSlug, and
    /// passes null as the final argument.
    /// </summary>
    private static InstallSkillResultDto Result(
        NormalizedSkillInstallRequest request,
        HeroAgentCliInstallStatus status,
        string userMessage,
        string? diagnosticMessage = null) => SkillInstallService.CreateResult(
        request.SkillId,
        request.Source,
        request.SkillSlug,
        request.NormalizedSkillKey,
        request.InstallReference,
        request.Version,
        status,
        userMessage,
        diagnosticMessage,
        null);

    // Counts files and bytes of one recursive destination copy against its limits.
    private sealed class CopyCounts
    {
        public int Files { get; set; }

        public long Bytes { get; set; }
    }

    // A refused destination copy.
    private sealed class SkillCopyRejectedException(string message, bool tooLarge) : Exception(message)
    {
        /// <summary>
        /// PublishAsync uses this flag to choose between the too-large and not-valid user messages.
        /// </summary>
        public bool TooLarge { get; } = tooLarge;
    }
}

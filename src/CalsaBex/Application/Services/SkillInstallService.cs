/*
 * Installs a skill, either globally by running the external "skills" command or into a skills base
 * through an optional installer, and reports the outcome as a result object or as a stream of
 * events. Both public entry points go through InstallCoreAsync, which resolves the target and then
 * calls RunInstallAsync. RunInstallAsync normalizes the reference, takes a per-skill lock, checks
 * prerequisites, runs or delegates the install, maps the outcome to a status, and on success
 * records metadata. Each path that returns normally emits one "completed" event. The lock table is
 * static and is shared by every instance in the process.
 */
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using System.Threading.Channels;
using CalsaBex.Application.Contracts.Dto;
using TallaTia.Libs.Core.Discovery;
using TallaTia.Libs.Core.Environment;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Logging;

namespace CalsaBex.Application.Services;

internal sealed class SkillInstallService : ISkillInstallService
{
    private readonly ISkillInstallReferenceNormalizer _referenceNormalizer;
    private readonly IRuntimeEnvironmentResolver _runtimeEnvironmentResolver;
    private readonly IManagedSkillsCommandRunner _managedSkillsCommandRunner;
    private readonly ILocalSkillCommandAdapter _localSkillCommandAdapter;
    private readonly ILocalSkillManagedInstallMetadataStore _managedInstallMetadataStore;
    private readonly IOptions<SkillInstallServiceOptions> _options;
    private readonly ILogger<SkillInstallService> _logger;
    private readonly CliExecutableResolver _executableResolver;
    /// <summary>
    /// Optional: when no installer is registered, skills-base requests still complete, but with a
    /// Failed result rather than an exception.
    /// </summary>
    private readonly SkillBaseInstaller? _skillBaseInstaller;
    /// <summary>
    /// One single-slot semaphore per install key, created on first use and matched
    /// case-insensitively, so "Foo" and "foo" contend for the same lock across all service
    /// instances.
    /// </summary>
    private static readonly ConcurrentDictionary<string, SemaphoreSlim> InstallLocks = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// The base installer defaults to null, so the service can be built where skills-base installs
    /// are not configured.
    /// </summary>
    public SkillInstallService(
        ISkillInstallReferenceNormalizer referenceNormalizer,
        IRuntimeEnvironmentResolver runtimeEnvironmentResolver,
        IManagedSkillsCommandRunner managedSkillsCommandRunner,
        ILocalSkillCommandAdapter localSkillCommandAdapter,
        ILocalSkillManagedInstallMetadataStore managedInstallMetadataStore,
        IOptions<SkillInstallServiceOptions> options,
        ILogger<SkillInstallService> logger,
        CliExecutableResolver executableResolver,
        SkillBaseInstaller? skillBaseInstaller = null)
    {
        _referenceNormalizer = referenceNormalizer;
        _runtimeEnvironmentResolver = runtimeEnvironmentResolver;
        _managedSkillsCommandRunner = managedSkillsCommandRunner;
        _localSkillCommandAdapter = localSkillCommandAdapter;
        _managedInstallMetadataStore = managedInstallMetadataStore;
        _options = options;
        _logger = logger;
        _executableResolver = executableResolver;
        _skillBaseInstaller = skillBaseInstaller;
    }

    public async Task<InstallSkillResultDto> InstallAsync(
        InstallSkillRequestDto input,
        CancellationToken cancellationToken = default)
    {
        // A null callback makes every emit step a no-op, so the caller gets only the final result
        // from the same code path that streaming uses.
        return await InstallCoreAsync(input, onEventAsync: null, cancellationToken);
    }

    /// <summary>
    /// Runs the install on a background task that pushes events into a channel, and hands back the
    /// reader so the caller consumes events as they are produced.
    /// </summary>
    public IAsyncEnumerable<InstallSkillStreamEventDto> InstallStreamAsync(
        InstallSkillRequestDto input,
        CancellationToken cancellationToken = default)
    {
        // Checked here so a null request throws to the caller right away, instead of surfacing
        // inside the background task as a failure event.
        ArgumentNullException.ThrowIfNull(input);

        // Exactly one background task writes and one enumeration reads. Being unbounded, writes
        // never wait for the reader, so progress callbacks from the command runner are not held up
        // by a slow consumer.
        var channel = Channel.CreateUnbounded<InstallSkillStreamEventDto>(new UnboundedChannelOptions
        {
            SingleReader = true,
            SingleWriter = true
        });

        // Started with CancellationToken.None so the task always runs and its finally block always
        // completes the writer. The caller's token is passed into the install itself instead.
        _ = Task.Run(async () =>
        {
            try
            {
                // Each event the install emits is written to the channel. If the caller cancels,
                // the cancellation is swallowed and no terminal event is written; the stream
                // simply ends.
                await InstallCoreAsync(input, async (streamEvent, token) =>
                {
                    await channel.Writer.WriteAsync(streamEvent, token);
                }, cancellationToken);
            }
            catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
            {
            }
            catch (Exception exception)
            {
                // Any other exception is logged and turned into a last "completed" event with
                // Failed status, so the reader still sees an outcome.
                _logger.LogError(exception, "Managed skill install stream crashed unexpectedly.");
                await TryWriteTerminalFailureAsync(channel.Writer, input, exception, cancellationToken);
            }
            finally
            {
                // Completing the writer ends the reader's enumeration; without it ReadAllAsync
                // would wait for more items indefinitely.
                channel.Writer.TryComplete();
            }
        }, CancellationToken.None);

        return channel.Reader.ReadAllAsync(cancellationToken);
    }

    /// <summary>
    /// Shared core of both entry points. An unknown target is rejected before normalization or
    /// locking; otherwise the result is tagged with the resolved target and base id.
    /// </summary>
    private async Task<InstallSkillResultDto> InstallCoreAsync(
        InstallSkillRequestDto input,
        Func<InstallSkillStreamEventDto, CancellationToken, Task>? onEventAsync,
        CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(input);

        if (!TryResolveTarget(input.InstallTarget, out var target))
        {
            var unknown = CreateResult(input.Id, input.Source, input.SkillSlug, normalizedSkillKey: null, installReference: null, input.Version, HeroAgentCliInstallStatus.Unsupported,
                "The install target is not supported. Choose the global install or a skills base.",
                $"Unknown install target '{input.InstallTarget?.Trim()}'.");
            // Set before emitting, so the completed event copies the raw trimmed target from the
            // result.
            unknown.InstallTarget = input.InstallTarget?.Trim();
            await EmitTerminalAsync(unknown, onEventAsync, cancellationToken);
            return unknown;
        }

        // The base id is kept only for skills-base targets; a global request drops any supplied
        // id. For example, " team " becomes "team", and it is not checked for emptiness here.
        var skillBaseId = target == "skills-base" ? input.SkillBaseId?.Trim() : null;

        // Results built inside RunInstallAsync have no target or base id yet, because those are
        // set only at the end of this method. This wrapper stamps them on every event before it is
        // forwarded.
        Func<InstallSkillStreamEventDto, CancellationToken, Task>? targetAwareEventAsync = onEventAsync is null
            ? null
            : (streamEvent, token) =>
            {
                streamEvent.InstallTarget = target;
                streamEvent.SkillBaseId = skillBaseId;
                return onEventAsync(streamEvent, token);
            };

        var result = await RunInstallAsync(input, target, skillBaseId, targetAwareEventAsync, cancellationToken);
        result.InstallTarget = target;
        result.SkillBaseId = skillBaseId;
        return result;
    }

    /// <summary>
    /// Maps null, blank or "global" (case-insensitive) to "global", and "skills-base" to
    /// "skills-base". Anything else returns false with the trimmed input, for example " Skills-Base
    /// " gives "skills-base" and "local" gives false with "local".
    /// </summary>
    internal static bool TryResolveTarget(string? installTarget, out string target)
    {
        var normalized = installTarget?.Trim();
        if (string.IsNullOrEmpty(normalized) || string.Equals(normalized, "global", StringComparison.OrdinalIgnoreCase))
        {
            target = "global";
            return true;
        }

        if (string.Equals(normalized, "skills-base", StringComparison.OrdinalIgnoreCase))
        {
            target = "skills-base";
            return true;
        }

        target = normalized;
        return false;
    }

    private async Task<InstallSkillResultDto> RunInstallAsync(
        InstallSkillRequestDto input,
        string target,
        string? skillBaseId,
        Func<InstallSkillStreamEventDto, CancellationToken, Task>? onEventAsync,
        CancellationToken cancellationToken)
    {
        // The normalizer decides whether the reference is installable. An unsupported result, or
        // one without a request, ends here as Unsupported with the normalizer's own messages, and
        // no lock is taken.
        var normalization = _referenceNormalizer.Normalize(input.Id, input.Source, input.SkillSlug, input.Version);
        if (!normalization.IsSupported || normalization.Request is null)
        {
            var invalid = CreateResult(
                input.Id,
                input.Source,
                input.SkillSlug,
                normalizedSkillKey: null,
                installReference: null,
                input.Version,
                HeroAgentCliInstallStatus.Unsupported,
                normalization.UserMessage,
                normalization.DiagnosticMessage);
            await EmitTerminalAsync(invalid, onEventAsync, cancellationToken);
            return invalid;
        }

        var request = normalization.Request;
        // Global installs lock on the normalized key alone, and base installs on "base:" + base id
        // + ":" + key, for example "base:b1:foo". The same skill can therefore install into two
        // bases, or globally and into a base, at the same time, but not twice into the same place.
        var installLockKey = target == "skills-base"
            ? "base:" + skillBaseId + ":" + request.NormalizedSkillKey
            : request.NormalizedSkillKey;
        var installLock = InstallLocks.GetOrAdd(installLockKey, static _ => new SemaphoreSlim(1, 1));
        // A zero timeout makes this a non-blocking try: a second request for the same key is
        // answered at once with Busy instead of queueing behind the running install.
        if (!await installLock.WaitAsync(0, cancellationToken))
        {
            var alreadyRunning = CreateResult(
                request,
                HeroAgentCliInstallStatus.Busy,
                "A managed install for this skill is already running.",
                "Concurrent skill install request rejected.");
            await EmitTerminalAsync(alreadyRunning, onEventAsync, cancellationToken);
            return alreadyRunning;
        }

        // The lock is held from here on. The finally block releases it on every return and
        // exception below, but never on the Busy path above, where it was not acquired.
        try
        {
            // Resolved once per install and used both for the executable check and as the
            // command's environment.
            var environment = await _runtimeEnvironmentResolver.ResolveAsync(cancellationToken);
            var preflightFailure = ValidatePrerequisites(request, environment);
            if (preflightFailure is not null)
            {
                await EmitTerminalAsync(preflightFailure, onEventAsync, cancellationToken);
                return preflightFailure;
            }

            // A skills-base install is delegated entirely. This service emits no "started" event
            // for it and records no metadata; it only emits the terminal event.
            if (target == "skills-base")
            {
                InstallSkillResultDto baseResult;
                if (_skillBaseInstaller is null)
                {
                    baseResult = CreateResult(
                        request,
                        HeroAgentCliInstallStatus.Failed,
                        "Skills base installs are not available on this server.",
                        "SkillBaseInstaller is not registered.");
                }
                else
                {
                    baseResult = await _skillBaseInstaller.InstallAsync(request, skillBaseId!, environment, onEventAsync, cancellationToken);
                }

                await EmitTerminalAsync(baseResult, onEventAsync, cancellationToken);
                return baseResult;
            }

            // Announced before the command runs, with status Busy, so a stream reader sees
            // activity before any output arrives.
            await EmitEventAsync(
                CreateStreamEvent(
                    "started",
                    CreateResult(
                        request,
                        HeroAgentCliInstallStatus.Busy,
                        "Starting the managed install command. Live progress will appear here as output arrives.",
                        "Managed skill install started."),
                    latestLine: null),
                onEventAsync,
                cancellationToken);

            // The arguments are fixed except for the install reference from normalization.
            var arguments = new[] { "add", request.InstallReference, "-g", "-y" };
            // Timeout and output cap come from options. Each progress report becomes a "progress"
            // event with Busy status, and its wording depends on whether the report is an error.
            // The event is sent with the runner's own progress token.
            var execution = await _managedSkillsCommandRunner.ExecuteAsync(
                new ManagedSkillsCommandExecutionRequest(
                    arguments,
                    environment,
                    _options.Value.InstallTimeout,
                    _options.Value.MaxCapturedOutputCharacters,
                    async (progress, progressCancellationToken) =>
                    {
                        await EmitEventAsync(
                            CreateStreamEvent(
                                "progress",
                                CreateResult(
                                    request,
                                    HeroAgentCliInstallStatus.Busy,
                                    progress.IsError
                                        ? "The installer reported an issue. Live diagnostics are updating below."
                                        : "The installer is still running. Live progress is updating below.",
                                    progress.Diagnostics),
                                latestLine: progress.LatestLine),
                            onEventAsync,
                            progressCancellationToken);
                    }),
                cancellationToken);

            InstallSkillResultDto result;
            // Timeout is checked before the exit code, so a timed-out run is Failed whatever code
            // it left. Only a started run with exit code 0 is Succeeded; a non-zero code, a failed
            // start or a missing execution result is Failed.
            if (execution is not null && execution.Started)
            {
                if (execution.TimedOut)
                {
                    result = CreateResult(
                        request,
                        HeroAgentCliInstallStatus.Failed,
                        "The install command timed out. Check network access and package-manager health, then try again.",
                        $"Install command timed out after {_options.Value.InstallTimeout}.");
                }
                else if (execution.ExitCode == 0)
                {
                    result = CreateResult(request, HeroAgentCliInstallStatus.Succeeded, "Skill installation completed successfully.", execution.Diagnostics);
                }
                else
                {
                    result = CreateResult(request, HeroAgentCliInstallStatus.Failed, "The install command failed. Review the latest diagnostics and retry when ready.", execution.Diagnostics);
                }
            }
            else
            {
                result = execution is not null
                    ? CreateResult(request, HeroAgentCliInstallStatus.Failed, "Unable to start the managed install command.", execution.StartErrorMessage)
                    : CreateResult(request, HeroAgentCliInstallStatus.Failed, "The install command failed. Review the latest diagnostics and retry when ready.", "The managed skills command runner returned no execution result.");
            }

            // Only Failed outcomes are logged here; the diagnostics stay in the result.
            if (result.Status == HeroAgentCliInstallStatus.Failed)
            {
                _logger.LogWarning("Managed skill install failed for {SkillKey}. Status={Status}", request.NormalizedSkillKey, result.Status);
            }

            // Metadata is written before the completed event, so a reader that sees success finds
            // the metadata already in place. Failures there never change the status.
            if (result.Status == HeroAgentCliInstallStatus.Succeeded || result.Status == HeroAgentCliInstallStatus.AlreadyInstalled)
            {
                await TryPersistManagedInstallMetadataAsync(request, cancellationToken);
            }

            await EmitTerminalAsync(result, onEventAsync, cancellationToken);
            return result;
        }
        finally
        {
            installLock.Release();
        }
    }

    /// <summary>
    /// Returns null when ready, or a PrerequisiteMissing result. It looks up "skills" in the
    /// resolved environment handed to the executable resolver, not in the current process
    /// environment.
    /// </summary>
    private InstallSkillResultDto? ValidatePrerequisites(
        NormalizedSkillInstallRequest request,
        IReadOnlyDictionary<string, string> environment)
    {
        var skillsPresent = _executableResolver.IsExecutableAvailable("skills", environment);

        if (!skillsPresent)
        {
            return CreateResult(
                request,
                HeroAgentCliInstallStatus.PrerequisiteMissing,
                "Skills CLI must be installed and reachable on PATH before this skill can be installed.",
                $"Executable 'skills' was not found in the resolved runtime environment.");
        }

        return null;
    }

    /// <summary>
    /// Fills the result from the normalized request, which also supplies the command preview that
    /// the raw-input overload lacks.
    /// </summary>
    internal static InstallSkillResultDto CreateResult(NormalizedSkillInstallRequest request, HeroAgentCliInstallStatus status, string? userMessage, string? diagnosticMessage)
        => CreateResult(
            request.SkillId,
            request.Source,
            request.SkillSlug,
            request.NormalizedSkillKey,
            request.InstallReference,
            request.Version,
            status,
            userMessage,
            diagnosticMessage,
            request.CommandPreview);

    /// <summary>
    /// Trims every text field. Optional fields that are null or blank become null, for example a
    /// version of "  " becomes null. The three required fields are trimmed directly and must be
    /// non-null. OccurredAt is the UTC time of creation.
    /// </summary>
    internal static InstallSkillResultDto CreateResult(
        string skillId,
        string source,
        string skillSlug,
        string? normalizedSkillKey,
        string? installReference,
        string? version,
        HeroAgentCliInstallStatus status,
        string? userMessage,
        string? diagnosticMessage,
        string? commandPreview = null)
        => new()
        {
            SkillId = skillId.Trim(),
            Source = source.Trim(),
            SkillSlug = skillSlug.Trim(),
            NormalizedSkillKey = string.IsNullOrWhiteSpace(normalizedSkillKey) ? null : normalizedSkillKey.Trim(),
            InstallReference = string.IsNullOrWhiteSpace(installReference) ? null : installReference.Trim(),
            CommandPreview = string.IsNullOrWhiteSpace(commandPreview) ? null : commandPreview.Trim(),
            Version = string.IsNullOrWhiteSpace(version) ? null : version.Trim(),
            Status = status,
            UserMessage = string.IsNullOrWhiteSpace(userMessage) ? null : userMessage.Trim(),
            DiagnosticMessage = string.IsNullOrWhiteSpace(diagnosticMessage) ? null : diagnosticMessage.Trim(),
            OccurredAt = DateTimeOffset.UtcNow
        };

    /// <summary>
    /// Copies every field of the result, including its timestamp, so an event carries the time its
    /// result was built. Only the latest output line is trimmed and blank-checked here.
    /// </summary>
    internal static InstallSkillStreamEventDto CreateStreamEvent(
        string eventType,
        InstallSkillResultDto result,
        string? latestLine)
        => new()
        {
            EventType = eventType,
            SkillId = result.SkillId,
            Source = result.Source,
            SkillSlug = result.SkillSlug,
            NormalizedSkillKey = result.NormalizedSkillKey,
            InstallReference = result.InstallReference,
            CommandPreview = result.CommandPreview,
            Version = result.Version,
            Status = result.Status,
            UserMessage = result.UserMessage,
            DiagnosticMessage = result.DiagnosticMessage,
            LatestLine = string.IsNullOrWhiteSpace(latestLine) ? null : latestLine.Trim(),
            InstallTarget = result.InstallTarget,
            SkillBaseId = result.SkillBaseId,
            OccurredAt = result.OccurredAt
        };

    /// <summary>
    /// Does nothing without a callback, which lets the non-streaming path share all emit calls.
    /// </summary>
    internal static async Task EmitEventAsync(
        InstallSkillStreamEventDto streamEvent,
        Func<InstallSkillStreamEventDto, CancellationToken, Task>? onEventAsync,
        CancellationToken cancellationToken)
    {
        if (onEventAsync is null)
        {
            return;
        }

        await onEventAsync(streamEvent, cancellationToken);
    }

    /// <summary>
    /// Every terminal event has type "completed" and no latest line.
    /// </summary>
    private static Task EmitTerminalAsync(
        InstallSkillResultDto result,
        Func<InstallSkillStreamEventDto, CancellationToken, Task>? onEventAsync,
        CancellationToken cancellationToken)
        => EmitEventAsync(CreateStreamEvent("completed", result, latestLine: null), onEventAsync, cancellationToken);

    /// <summary>
    /// Built from the raw request because the failure may have happened before normalization.
    /// Missing identity fields become empty strings, the exception message becomes the diagnostic,
    /// and no target or base id is set.
    /// </summary>
    private static Task TryWriteTerminalFailureAsync(
        ChannelWriter<InstallSkillStreamEventDto> writer,
        InstallSkillRequestDto input,
        Exception exception,
        CancellationToken cancellationToken)
    {
        var fallback = new InstallSkillStreamEventDto
        {
            EventType = "completed",
            SkillId = input.Id?.Trim() ?? string.Empty,
            Source = input.Source?.Trim() ?? string.Empty,
            SkillSlug = input.SkillSlug?.Trim() ?? string.Empty,
            Version = string.IsNullOrWhiteSpace(input.Version) ? null : input.Version.Trim(),
            Status = HeroAgentCliInstallStatus.Failed,
            UserMessage = "The install stream failed unexpectedly before completion.",
            DiagnosticMessage = exception.Message,
            OccurredAt = DateTimeOffset.UtcNow
        };

        return writer.WriteAsync(fallback, cancellationToken).AsTask();
    }

    /// <summary>
    /// Lists the global skills, picks the entry that best matches the request, and writes metadata
    /// into its directory. A missing entry, a rejected write or an exception is only logged as a
    /// warning, so a successful install stays Succeeded.
    /// </summary>
    private async Task TryPersistManagedInstallMetadataAsync(
        NormalizedSkillInstallRequest request,
        CancellationToken cancellationToken)
    {
        try
        {
            var inventory = await _localSkillCommandAdapter.ListGlobalSkillsAsync(cancellationToken);
            var installedEntry = FindInstalledSkill(inventory, request);
            if (installedEntry is null)
            {
                _logger.LogWarning(
                    "Managed skill install finished for {SkillKey}, but the installed skill directory could not be resolved for metadata persistence.",
                    request.NormalizedSkillKey);
                return;
            }

            var written = _managedInstallMetadataStore.TryWrite(installedEntry.Path, request, DateTimeOffset.UtcNow);
            if (!written)
            {
                _logger.LogWarning(
                    "Managed skill install finished for {SkillKey}, but backend metadata could not be persisted to '{SkillPath}'.",
                    request.NormalizedSkillKey,
                    installedEntry.Path);
            }
        }
        catch (Exception exception)
        {
            _logger.LogWarning(
                exception,
                "Managed skill install finished for {SkillKey}, but metadata persistence failed unexpectedly.",
                request.NormalizedSkillKey);
        }
    }

    /// <summary>
    /// Keeps only entries scoring above zero and takes the highest score. Ties go to the name that
    /// comes first case-insensitively. Returns null when nothing matches.
    /// </summary>
    private static LocalSkillInventoryEntry? FindInstalledSkill(
        IReadOnlyList<LocalSkillInventoryEntry> inventory,
        NormalizedSkillInstallRequest request)
    {
        return inventory
            .Select(item => new { Item = item, Score = GetInventoryMatchScore(item, request) })
            .Where(candidate => candidate.Score > 0)
            .OrderByDescending(candidate => candidate.Score)
            .ThenBy(candidate => candidate.Item.Name, StringComparer.OrdinalIgnoreCase)
            .Select(candidate => candidate.Item)
            .FirstOrDefault();
    }

    /// <summary>
    /// Adds weights for each agreement, all compared case-insensitively. For example, an entry
    /// whose metadata key matches (100), whose name equals the slug (50) and whose folder name
    /// equals the slug (15) scores 165. An entry without metadata whose name equals only the skill
    /// id scores 20.
    /// </summary>
    private static int GetInventoryMatchScore(LocalSkillInventoryEntry item, NormalizedSkillInstallRequest request)
    {
        var score = 0;
        var metadata = item.ManagedInstallMetadata;
        // Metadata matches weigh most because they record which request produced the entry. Name
        // and folder matches still let entries without metadata score.
        if (metadata is not null)
        {
            if (string.Equals(metadata.NormalizedSkillKey, request.NormalizedSkillKey, StringComparison.OrdinalIgnoreCase))
            {
                score += 100;
            }

            if (string.Equals(metadata.SkillId, request.SkillId, StringComparison.OrdinalIgnoreCase))
            {
                score += 80;
            }

            if (string.Equals(metadata.Source, request.Source, StringComparison.OrdinalIgnoreCase) &&
                string.Equals(metadata.SkillSlug, request.SkillSlug, StringComparison.OrdinalIgnoreCase))
            {
                score += 60;
            }
        }

        if (string.Equals(item.Name, request.SkillSlug, StringComparison.OrdinalIgnoreCase))
        {
            score += 50;
        }

        if (string.Equals(item.Name, request.SkillId, StringComparison.OrdinalIgnoreCase))
        {
            score += 20;
        }

        // Trailing separators are removed first, so "/skills/foo/" yields "foo" rather than an
        // empty file name.
        if (string.Equals(Path.GetFileName(item.Path.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)), request.SkillSlug, StringComparison.OrdinalIgnoreCase))
        {
            score += 15;
        }

        return score;
    }
}

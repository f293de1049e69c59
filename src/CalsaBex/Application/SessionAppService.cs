/*
 * Runs session-level operations on top of Orleans session grains: building response summaries,
 * completing, switching a stopped session's Agent, deleting, serving local image files, and
 * opening paths in Code Server or on the host. Several public methods first fetch a
 * SessionResponseDto snapshot and base every filesystem decision on its Type, WorkingDirectory,
 * ProjectPath, ProposalName and Metadata. Path requests go through a normalizer and then
 * ResolveChatLocalPath, which converts file URIs, keeps absolute paths, and resolves relative ones
 * against an ordered list of bases, optionally filtered by allowed roots. Local images also go
 * through symbolic-link resolution, so the physical file is checked against the roots both before
 * and after its header is read. The class holds no mutable state; the only shared data are its
 * static read-only tables.
 */
using System.Text;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using Orleans;
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Application.Services;
using CalsaBex.ClaudeHelper.Services;
using CalsaBex.DomainServices;
using CalsaBex.Models;
using CalsaBex.Orleans;
using Volo.Abp;
using Volo.Abp.Application.Services;
using Volo.Abp.Uow;

namespace CalsaBex.Application;

/// <summary>
/// Application service whose dependencies come in through the primary constructor. Grain calls go
/// through grainFactory, and the repositories are used only where a method needs the stored entity
/// rather than the grain's snapshot.
/// </summary>
public class SessionAppService(
    ISessionRepository sessionRepository,
    IProjectRepository projectRepository,
    IProjectAppService projectAppService,
    IOpenSpecFileService openSpecFileService,
    IMonoSpecsService monoSpecsService,
    IGrainFactory grainFactory,
    IHeroRepository heroRepository,
    IHostPathLauncher hostPathLauncher,
    ILogger<SessionAppService> logger)
    : ApplicationService, ISessionAppService
{
    private const string ChatBindingMetadataKey = "chatBinding";
    private const string SessionNotFoundCode = "PCode.Session.NotFound";
    private const string SwitchTargetRequiredCode = "PCode.Session.SwitchStoppedAgent.TargetRequired";
    private const string SwitchInvalidStateCode = "PCode.Session.SwitchStoppedAgent.InvalidState";
    private const string SwitchCurrentExecutorMissingCode = "PCode.Session.SwitchStoppedAgent.CurrentExecutorMissing";
    private const string SwitchTargetUnavailableCode = "PCode.Session.SwitchStoppedAgent.TargetUnavailable";
    /// <summary>
    /// 50 * 1024 * 1024 = 52428800, which matches the "50 MiB limit" message in
    /// GetLocalImageContentAsync.
    /// </summary>
    private const long MaxLocalImageBytes = 52428800L;
    /// <summary>
    /// Number of leading bytes read for the content check. The widest check in
    /// MatchesLocalImageSignature reads bytes 8 to 12, so 32 covers every supported format.
    /// </summary>
    private const int LocalImageHeaderBytes = 32;
    /// <summary>
    /// Caps how many symbolic links ResolveLocalImagePhysicalPath follows through its recursion
    /// before it rejects the path.
    /// </summary>
    private const int MaxLocalImageLinkHops = 40;
    private static readonly byte[] PngSignature = [0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A];
    /// <summary>
    /// Maps the lexical extension to the content type that is returned. An extension missing from
    /// this table is rejected as an unsupported format before the file is touched. The lookup
    /// ignores case, so ".PNG" resolves as well.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, string> LocalImageContentTypes =
        new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            [".png"] = "image/png",
            [".jpg"] = "image/jpeg",
            [".jpeg"] = "image/jpeg",
            [".gif"] = "image/gif",
            [".webp"] = "image/webp",
            [".avif"] = "image/avif",
            [".bmp"] = "image/bmp"
        };

    /// <summary>
    /// Returns the summary held by the session grain, unlike the overload below, which builds it
    /// from a stored Session entity.
    /// </summary>
    public async Task<SessionResponseDto> BuildSessionResponseDtoAsync(SessionId sessionId)
    {
        var sessionGrain = grainFactory.GetSessionGrain(sessionId);
        return await sessionGrain.GetSessionResponseAsync();
    }

    /// <summary>
    /// Builds the summary from the entity plus the project record, then adds grain-held data. Each
    /// optional section is filled in a separate try block, so a failure there only leaves that
    /// section unset and the base DTO is still returned.
    /// </summary>
    [UnitOfWork(false)]
    public async Task<SessionResponseDto> BuildSessionResponseDtoAsync(Session session)
    {
        var project = await projectRepository.GetAsync(session.ProjectId);

        var isMonoSpecs = false;

        var responseDto = new SessionResponseDto
        {
            SessionId = session.Id,
            Title = session.Title,
            Description = session.Description,
            ChiefComplaint = session.ChiefComplaint,
            Type = session.Type,
            Status = session.Status,
            Code = session.Code.Value,
            IsActive = SessionRuntimeState.IsActiveForSummary(session),
            PreviousStatus = SessionRuntimeState.ResolvePreviousStatusForResponse(session),
            LastActiveAt = session.LastActiveAt,
            ProjectId = session.ProjectId,
            ProposalName = session.ProposalName,
            ProjectName = project.Name,
            ProjectPath = project.Path,
            IsMonoSpecs = isMonoSpecs,
            WorkingDirectory = session.WorkingDirectory,
            Metadata = session.Metadata
        };

        // Resolve chat hero display information using Orleans Grain
        try
        {
            var grain = grainFactory.GetSessionGrain(session.Id);
            // Populate the chat hero with clean Orleans reference semantics.
            responseDto.ChatHero = await grain.GetChatHeroAsync();
            // ChatExecutorType mirrors the hero's executor so that callers such as
            // ResolveCurrentExecutorType have a fallback field. It stays null when there is no
            // hero.
            responseDto.ChatExecutorType = responseDto.ChatHero?.ExecutorType;
        }
        catch (Exception ex)
        {
            // If Orleans call fails, return without chat hero info
            // Log warning but don't fail the entire request
            logger.LogWarning(
                ex,
                "Failed to load the chat hero for session {SessionId}; returning the summary without it",
                session.Id.Value);
        }

        // Load OpenSpec files information for Proposal sessions
        if (session.Type == SessionType.Proposal && !string.IsNullOrEmpty(session.ProposalName))
        {
            try
            {
                // OpenSpec files are looked up under the session's own working directory when one
                // is set, otherwise under the project root.
                var workingPath = string.IsNullOrEmpty(session.WorkingDirectory)
                    ? project.Path
                    : session.WorkingDirectory;
                var openSpecFilesInfo = await openSpecFileService.GetOpenSpecFilesInfoAsync(
                    workingPath,
                    session.ProposalName);
                responseDto.OpenSpecFiles = openSpecFilesInfo;
            }
            catch
            {
                // OpenSpec files parsing failure should not affect main functionality
                // Silently continue
            }
        }

        // Stage data is only read for proposal sessions that are not deleted. A failure in either
        // grain call leaves both maps unassigned.
        if (session.Type == SessionType.Proposal &&
            session.Status != SessionStatus.Deleted)
        {
            try
            {
                var sessionGrain = grainFactory.GetSessionGrain(session.Id);
                var stageExecutors = await sessionGrain.GetAllStageExecutorsAsync();
                // The maps are assigned only when the grain returns entries, so an empty result
                // leaves the DTO's properties at their defaults instead of empty collections.
                if (stageExecutors.Count > 0)
                {
                    responseDto.StageExecutorMap = stageExecutors.ToDictionary(
                        kvp => kvp.Key,
                        kvp => new StageExecutorInfoDto
                        {
                            ProviderType = kvp.Value.ProviderType,
                            LastUpdated = kvp.Value.LastUpdated
                        });
                }

                var stageHeroSelections =
                    await sessionGrain.GetAllStageHeroSelectionsAsync();
                if (stageHeroSelections.Count > 0)
                {
                    responseDto.StageHeroSelectionMap = stageHeroSelections;
                }
            }
            catch
            {
            }
        }

        return responseDto;
    }

    public async Task<SessionResponseDto> CompleteAsync(SessionId sessionId)
    {
        var sessionGrain = grainFactory.GetSessionGrain(sessionId);
        return await sessionGrain.CompleteAsync();
    }

    /// <summary>
    /// Validates in a fixed order before any state changes: target given, session exists, session
    /// stopped, current executor known, target id a non-empty GUID, target hero exists and is
    /// enabled. The grain is called only after every check passes, and each failure raises its own
    /// business code.
    /// </summary>
    [UnitOfWork(false)]
    public async Task<SessionResponseDto> SwitchStoppedSessionAgentAsync(
        SessionId sessionId,
        string? heroId)
    {
        // Trimming first means " " and null both fail the required check, and the grain later
        // receives the trimmed id string.
        var normalizedHeroId = heroId?.Trim();
        if (string.IsNullOrWhiteSpace(normalizedHeroId))
        {
            throw new BusinessException(SwitchTargetRequiredCode,
                "A target Agent is required.");
        }

        var session = await sessionRepository.FindAsync(sessionId)
                      ?? throw new BusinessException(SessionNotFoundCode,
                          $"Session with ID '{sessionId.Value}' not found");
        // The snapshot is built from the repository entity through the overload above, so the
        // state check sees the stored status together with the grain's chat hero and stage
        // executors.
        var snapshot = await BuildSessionResponseDtoAsync(session);
        if (!IsStoppedSwitchableSession(snapshot))
        {
            throw new BusinessException(SwitchInvalidStateCode,
                "Only stopped chat or proposal sessions can switch Agents.");
        }

        // Only the presence of a current executor is required here; its value is not compared with
        // the target hero.
        var currentExecutorType = ResolveCurrentExecutorType(snapshot);
        if (currentExecutorType is null)
        {
            throw new BusinessException(SwitchCurrentExecutorMissingCode,
                "The current session Agent binding could not be resolved.");
        }

        // An id that is not a GUID and the empty GUID both surface as "target unavailable", the
        // same error as an unknown or disabled hero.
        if (!Guid.TryParse(normalizedHeroId, out var heroGuid) || heroGuid == Guid.Empty)
        {
            throw new BusinessException(SwitchTargetUnavailableCode,
                "The target Agent is unavailable.");
        }

        var targetHero = await heroRepository.FindAsync(HeroId.From(heroGuid));
        if (targetHero is not { IsEnabled: true })
        {
            throw new BusinessException(SwitchTargetUnavailableCode,
                "The target Agent is unavailable.");
        }

        var sessionGrain = grainFactory.GetSessionGrain(sessionId);
        return await sessionGrain.SwitchStoppedSessionAgentAsync(normalizedHeroId);
    }


    /// <summary>
    /// Reads the grain snapshot first, because it supplies the proposal name and paths needed to
    /// remove files before the session itself is deleted.
    /// </summary>
    public async Task DeleteSessionAsync(SessionId sessionId, bool deleteFiles = false)
    {
        var sessionGrain = grainFactory.GetSessionGrain(sessionId);
        var session = await sessionGrain.GetSessionResponseAsync();

        // Delete OpenSpec files if requested (catch exceptions gracefully)
        if (deleteFiles && session.Type == SessionType.Proposal &&
            !string.IsNullOrEmpty(session.ProposalName))
        {
            // File removal is best effort: a failure is logged and the session is still deleted
            // afterwards. The working directory falls back to the project path, as in
            // BuildSessionResponseDtoAsync.
            try
            {
                var workingDirectory = string.IsNullOrEmpty(session.WorkingDirectory)
                    ? session.ProjectPath
                    : session.WorkingDirectory;
                await openSpecFileService.DeleteProposalFilesAsync(
                    workingDirectory,
                    session.ProposalName);
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex,
                    "Failed to delete OpenSpec files for session {SessionId}, proposal {ProposalName}. Deleting session anyway.",
                    sessionId.Value, session.ProposalName);
            }
        }

        // Delete the session through Orleans
        await sessionGrain.DeleteAsync();
    }

    /// <summary>
    /// A session can switch only if it is a chat or proposal, is not deleted, is not waiting for a
    /// reply, and is not active according to the snapshot's IsActive flag and status.
    /// </summary>
    private static bool IsStoppedSwitchableSession(SessionResponseDto snapshot)
    {
        if (snapshot.Type is not (SessionType.Chat or SessionType.Proposal))
        {
            return false;
        }

        if (snapshot.Status == SessionStatus.Deleted ||
            SessionRuntimeState.IsWaitingForReply(snapshot.Status))
        {
            return false;
        }

        return !SessionRuntimeState.IsActiveForSummary(
            snapshot.IsActive,
            snapshot.Status);
    }

    /// <summary>
    /// Chat sessions take the hero's executor, falling back to ChatExecutorType. Proposal sessions
    /// delegate to SessionStageExecutorResolver. A null result means there is no binding.
    /// </summary>
    private static AIProviderType? ResolveCurrentExecutorType(
        SessionResponseDto snapshot)
    {
        return snapshot.Type == SessionType.Chat
            ? snapshot.ChatHero?.ExecutorType ?? snapshot.ChatExecutorType
            : SessionStageExecutorResolver.ResolveCurrentProposalExecutorType(
                snapshot);
    }

    /// <summary>
    /// Serves a workspace image as a stream. The lexical path is resolved against the session's
    /// allowed roots, the extension picks the content type, symbolic links are resolved to the
    /// physical file, that file is checked against both lexical and physical roots, and the content
    /// is validated by size and header bytes. Ownership of the returned stream passes to the
    /// caller.
    /// </summary>
    public async Task<SessionLocalImageContent> GetLocalImageContentAsync(
        SessionId sessionId,
        string path,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var snapshot = await RequireSessionSnapshotAsync(sessionId);
        var rawPath = NormalizeLocalImagePath(path);
        var allowedRoots = GetAllowedChatLocalPathRoots(snapshot);
        // Passing allowedRoots here means an absolute path must lie under a root, and a relative
        // path is only tried against bases that stay under one.
        var lexicalPath = ResolveChatLocalPath(snapshot, rawPath, allowedRoots);
        var extension = Path.GetExtension(lexicalPath);
        if (!LocalImageContentTypes.TryGetValue(extension, out var contentType))
        {
            throw new BusinessException(
                "PCode.Session.LocalImage.UnsupportedFormat",
                "The selected file is not a supported image format.");
        }

        // The extension check above uses the lexical name, while the root check below uses the
        // fully link-resolved path. A link inside the workspace that points outside it therefore
        // fails EnsureWithinAllowedRoots.
        var physicalPath = ResolveLocalImagePhysicalPath(lexicalPath);
        EnsureWithinAllowedRoots(physicalPath, GetLocalImagePhysicalRoots(allowedRoots));
        // A directory named like "photos.png" passes the extension check, so it has to be rejected
        // explicitly before opening.
        if (Directory.Exists(physicalPath))
        {
            throw new BusinessException(
                "PCode.Session.LocalImage.UnsupportedFormat",
                "The selected path is a directory, not an image file.");
        }
        if (!File.Exists(physicalPath))
        {
            throw new BusinessException(
                "PCode.Session.LocalImage.NotFound",
                "The selected image does not exist in the current session workspace.");
        }

        cancellationToken.ThrowIfCancellationRequested();
        var stream = OpenLocalImageStream(physicalPath);
        // Tracks ownership of the stream: once the result is built, the caller owns it and the
        // finally block must not dispose it. Every throw before that point disposes it.
        var transferred = false;
        try
        {
            if (stream.Length > MaxLocalImageBytes)
            {
                throw new BusinessException(
                    "PCode.Session.LocalImage.TooLarge",
                    "The selected image exceeds the 50 MiB limit.");
            }

            var header = new byte[LocalImageHeaderBytes];
            // For a file shorter than 32 bytes only its length is requested, and ReadAtLeastAsync
            // with throwOnEndOfStream false may return fewer bytes. For example, a 2-byte file
            // "BM" gives headerRead 2, and the .bmp check still matches.
            var headerCount = (int)Math.Min(header.Length, stream.Length);
            var headerRead = await stream.ReadAtLeastAsync(
                header.AsMemory(0, headerCount),
                headerCount,
                throwOnEndOfStream: false,
                cancellationToken);
            if (!MatchesLocalImageSignature(extension, header.AsSpan(0, headerRead)))
            {
                throw new BusinessException(
                    "PCode.Session.LocalImage.UnsupportedFormat",
                    "The selected file content does not match its image format.");
            }

            // Rewinds so the caller reads from the first byte, including the header bytes consumed
            // above.
            stream.Position = 0;
            // Re-resolves the lexical path after the read. If a link along it now points
            // elsewhere, the open stream and the checked path may disagree, so the request fails.
            // Comparison is case-sensitive only on Linux.
            var postReadPhysicalPath = ResolveLocalImagePhysicalPath(lexicalPath);
            if (!string.Equals(postReadPhysicalPath, physicalPath,
                    LocalImagePathComparison))
            {
                throw new BusinessException(
                    "PCode.VsCodeServer.ChatLocalPathOutsideAllowedRoots",
                    "The selected image path changed while it was being read.");
            }

            transferred = true;
            // Length is read from the open stream, so it reflects the file actually opened rather
            // than a later state of the path.
            return new SessionLocalImageContent
            {
                Content = stream,
                ContentType = contentType,
                FileName = Path.GetFileName(lexicalPath),
                Length = stream.Length
            };
        }
        finally
        {
            if (!transferred) await stream.DisposeAsync();
        }
    }

    /// <summary>
    /// Linux file systems are usually case-sensitive, so physical paths are compared ordinally
    /// there and case-insensitively elsewhere.
    /// </summary>
    private static StringComparison LocalImagePathComparison =>
        OperatingSystem.IsLinux()
            ? StringComparison.Ordinal
            : StringComparison.OrdinalIgnoreCase;

    /// <summary>
    /// Rejects empty input, network-style prefixes and non-file URI schemes. Plain paths and local
    /// file URIs are returned trimmed but otherwise unchanged, for ResolveChatLocalPath to
    /// interpret.
    /// </summary>
    private static string NormalizeLocalImagePath(string? rawPath)
    {
        var path = rawPath?.Trim();
        if (string.IsNullOrEmpty(path))
        {
            throw new BusinessException(
                "PCode.Session.LocalImage.InvalidPath",
                "A local image path is required.");
        }
        if (path.StartsWith(@"\\", StringComparison.Ordinal) ||
            path.StartsWith("//", StringComparison.Ordinal))
        {
            throw new BusinessException(
                "PCode.Session.LocalImage.InvalidPath",
                "Network paths are not supported for local images.");
        }

        if (path.StartsWith("file:", StringComparison.OrdinalIgnoreCase))
        {
            if (!Uri.TryCreate(path, UriKind.Absolute, out var fileUri) ||
                !fileUri.IsFile ||
                (!string.IsNullOrEmpty(fileUri.Host) &&
                 !string.Equals(fileUri.Host, "localhost", StringComparison.OrdinalIgnoreCase)))
            {
                throw new BusinessException(
                    "PCode.Session.LocalImage.InvalidPath",
                    "Only local file URIs are supported for local images.");
            }
            return path;
        }

        // Reject every valid scheme other than file before any local path can leak.
        var schemeSeparator = path.IndexOf("://", StringComparison.Ordinal);
        if (schemeSeparator > 1 &&
            char.IsAsciiLetter(path[0]) &&
            path[..schemeSeparator].All(ch =>
                char.IsAsciiLetterOrDigit(ch) || ch is '+' or '-' or '.'))
        {
            throw new BusinessException(
                "PCode.Session.LocalImage.InvalidPath",
                "Only local file paths are supported for local images.");
        }

        return path;
    }

    /// <summary>
    /// Walks the full path one segment at a time from its root. At the first segment that is a
    /// symbolic link, it resolves the final target, appends the remaining segments, and recurses
    /// with hops incremented. Example: if /work/img links to /data/pics, then /work/img/a.png
    /// recurses on /data/pics/a.png with hops 1. Path.GetFullPath collapses ".." lexically before
    /// any link is followed.
    /// </summary>
    private static string ResolveLocalImagePhysicalPath(string path, int hops = 0)
    {
        var lexical = Path.GetFullPath(path);
        var root = Path.GetPathRoot(lexical) ?? string.Empty;
        var segments = lexical[root.Length..].Split(
            Path.DirectorySeparatorChar, StringSplitOptions.RemoveEmptyEntries);
        var current = root;
        for (var index = 0; index < segments.Length; index++)
        {
            var next = Path.Combine(current, segments[index]);
            // A FileInfo is used for anything that is not an existing directory, so files,
            // dangling links and missing entries are all probed through the same LinkTarget check.
            var entry = Directory.Exists(next)
                ? (FileSystemInfo)new DirectoryInfo(next)
                : new FileInfo(next);
            if (entry.LinkTarget is not null)
            {
                if (hops >= MaxLocalImageLinkHops)
                {
                    throw new BusinessException(
                        "PCode.Session.LocalImage.InvalidPath",
                        "The local image path has too many symbolic links.");
                }

                FileSystemInfo? resolved;
                // An IOException from final-target resolution is reported as a link loop.
                try { resolved = entry.ResolveLinkTarget(returnFinalTarget: true); }
                catch (IOException)
                {
                    throw new BusinessException(
                        "PCode.Session.LocalImage.InvalidPath",
                        "The local image path contains a symbolic link loop.");
                }
                if (resolved is null || !resolved.Exists)
                {
                    throw new BusinessException(
                        "PCode.Session.LocalImage.NotFound",
                        "The selected image does not exist in the current session workspace.");
                }
                return ResolveLocalImagePhysicalPath(
                    AppendLocalImagePathSegments(resolved.FullName,
                        segments[(index + 1)..]),
                    hops + 1);
            }
            // Once a segment does not exist, no deeper segment can be a link, so the rest is
            // appended unresolved. The later File.Exists check then reports the missing file.
            if (!entry.Exists)
            {
                return AppendLocalImagePathSegments(current, segments[index..]);
            }
            current = next;
        }
        return current;
    }

    /// <summary>
    /// Returns each allowed root both as given and in link-resolved form. This lets a physical path
    /// match even when a root itself sits behind a symbolic link. Roots that fail resolution keep
    /// only their lexical form.
    /// </summary>
    private static IReadOnlyList<string> GetLocalImagePhysicalRoots(
        IReadOnlyList<string> allowedRoots)
    {
        var roots = new List<string>(allowedRoots);
        foreach (var root in allowedRoots)
        {
            try
            {
                roots.Add(ResolveLocalImagePhysicalPath(root));
            }
            catch (BusinessException)
            {
            }
        }
        return roots;
    }

    private static string AppendLocalImagePathSegments(
        string basePath,
        IEnumerable<string> segments)
    {
        var result = basePath;
        foreach (var segment in segments)
        {
            result = Path.Combine(result, segment);
        }
        return result;
    }

    /// <summary>
    /// Opens read-only and lets other readers share the file. A file that vanished after the
    /// existence check is mapped to the same NotFound error as the earlier check.
    /// </summary>
    private static FileStream OpenLocalImageStream(string physicalPath)
    {
        try
        {
            return new FileStream(
                physicalPath,
                FileMode.Open,
                FileAccess.Read,
                FileShare.Read,
                bufferSize: 4096,
                FileOptions.Asynchronous);
        }
        catch (Exception ex) when (
            ex is FileNotFoundException or DirectoryNotFoundException)
        {
            throw new BusinessException(
                "PCode.Session.LocalImage.NotFound",
                "The selected image does not exist in the current session workspace.");
        }
    }

    /// <summary>
    /// Compares the leading bytes with the signature expected for the extension. Every multi-byte
    /// slice is guarded by a length check or by StartsWith, so a short header returns false instead
    /// of throwing. Extensions outside the table also return false.
    /// </summary>
    private static bool MatchesLocalImageSignature(
        string extension,
        ReadOnlySpan<byte> header)
    {
        return extension.ToLowerInvariant() switch
        {
            ".png" => header.StartsWith(PngSignature),
            ".jpg" or ".jpeg" => header.Length >= 3 &&
                                 header[0] == 0xFF &&
                                 header[1] == 0xD8 &&
                                 header[2] == 0xFF,
            ".gif" => header.StartsWith("GIF87a"u8) || header.StartsWith("GIF89a"u8),
            ".webp" => header.Length >= 12 &&
                       header[..4].SequenceEqual("RIFF"u8) &&
                       header[8..12].SequenceEqual("WEBP"u8),
            ".avif" => header.Length >= 12 &&
                       header[4..8].SequenceEqual("ftyp"u8) &&
                       (header[8..12].SequenceEqual("avif"u8) ||
                        header[8..12].SequenceEqual("avis"u8)),
            ".bmp" => header.StartsWith("BM"u8),
            _ => false
        };
    }

    /// <summary>
    /// Validates the target name before any grain call, then dispatches to a proposal folder, a
    /// chat-local path, or the default workspace. Any normalized value that is neither of the first
    /// two uses the default branch.
    /// </summary>
    public async Task<VsCodeServerLaunchResponseDto> OpenInCodeServerAsync(
        SessionId sessionId,
        string? target = null,
        string? path = null,
        string? currentInterfaceLanguage = null)
    {
        if (!VsCodeServerSessionLaunchTargets.TryNormalize(target, out var normalizedTarget))
        {
            throw new BusinessException(
                "PCode.VsCodeServer.InvalidLaunchTarget",
                $"Unknown Code Server target '{target}'. Supported values: " +
                $"{VsCodeServerSessionLaunchTargets.Default}, " +
                $"{VsCodeServerSessionLaunchTargets.ProposalFolder}, " +
                $"{VsCodeServerSessionLaunchTargets.ChatLocalPath}.",
                logLevel: LogLevel.Warning);
        }

        var snapshot = await RequireSessionSnapshotAsync(sessionId);

        return normalizedTarget switch
        {
            VsCodeServerSessionLaunchTargets.ProposalFolder => await OpenProposalFolderInCodeServerAsync(
                snapshot,
                currentInterfaceLanguage),
            VsCodeServerSessionLaunchTargets.ChatLocalPath => await OpenChatLocalPathInCodeServerAsync(
                snapshot,
                path,
                currentInterfaceLanguage),
            _ => await OpenDefaultSessionWorkspaceInCodeServerAsync(
                snapshot,
                currentInterfaceLanguage)
        };
    }

    /// <summary>
    /// For chat sessions whose metadata records a research output vault with an existing directory,
    /// that directory is opened. Otherwise the project is opened by its id.
    /// </summary>
    private async Task<VsCodeServerLaunchResponseDto> OpenDefaultSessionWorkspaceInCodeServerAsync(
        SessionResponseDto snapshot,
        string? currentInterfaceLanguage)
    {
        if (TryResolveResearchOutputVaultWorkspace(snapshot, out var researchWorkspacePath))
        {
            return await projectAppService.OpenResolvedPathInCodeServerAsync(
                researchWorkspacePath,
                currentInterfaceLanguage);
        }

        return await projectAppService.OpenInCodeServerAsync(
            snapshot.ProjectId.Value,
            currentInterfaceLanguage);
    }

    /// <summary>
    /// Rethrows only the grain's not-found error with a message that includes the session id. Any
    /// other exception propagates unchanged.
    /// </summary>
    private async Task<SessionResponseDto> RequireSessionSnapshotAsync(SessionId sessionId)
    {
        try
        {
            var sessionGrain = grainFactory.GetSessionGrain(sessionId);
            return await sessionGrain.GetSessionResponseAsync();
        }
        catch (BusinessException exception) when (
            string.Equals(
                exception.Code,
                SessionNotFoundCode,
                StringComparison.Ordinal))
        {
            throw new BusinessException(
                SessionNotFoundCode,
                $"Session '{sessionId.Value}' was not found.");
        }
    }

    private async Task<VsCodeServerLaunchResponseDto> OpenProposalFolderInCodeServerAsync(
        SessionResponseDto snapshot,
        string? currentInterfaceLanguage)
    {
        if (snapshot.Type != SessionType.Proposal)
        {
            throw new UserFriendlyException(
                "Only proposal sessions can open the current proposal folder in Code Server.",
                logLevel: LogLevel.Warning);
        }

        var proposalName = snapshot.ProposalName?.Trim();
        if (string.IsNullOrWhiteSpace(proposalName))
        {
            throw new UserFriendlyException(
                "This proposal session does not have a proposal name yet.",
                logLevel: LogLevel.Warning);
        }

        // Builds "openspec/changes/<name>" with forward slashes on every platform, for example
        // "openspec/changes/add-login", before handing it to the project service.
        var targetRelativePath = Path.Combine("openspec", "changes", proposalName)
            .Replace(Path.DirectorySeparatorChar, '/')
            .Replace(Path.AltDirectorySeparatorChar, '/');

        try
        {
            return await projectAppService.OpenInCodeServerAsync(
                snapshot.ProjectId.Value,
                currentInterfaceLanguage,
                targetRelativePath);
        }
        catch (DirectoryNotFoundException)
        {
            throw new BusinessException(
                "PCode.VsCodeServer.ProposalFolderNotFound",
                $"OpenSpec change folder '{targetRelativePath}' does not exist for this session.",
                logLevel: LogLevel.Warning);
        }
    }

    /// <summary>
    /// Order matters: the host-launch flag and the mode are checked before any session lookup, so a
    /// disallowed request never touches the grain.
    /// </summary>
    public async Task OpenLocalPathOnHostAsync(
        SessionId sessionId,
        string path,
        string mode,
        bool hostLaunchAllowed)
    {
        if (!hostLaunchAllowed)
        {
            throw new BusinessException(
                "PCode.VsCodeServer.HostLaunchUnavailable",
                "Opening paths on the host is only available when the backend runs on this machine.",
                logLevel: LogLevel.Warning);
        }

        if (!HostPathCommandBuilder.TryParseMode(mode, out var hostLaunchMode))
        {
            throw new BusinessException(
                "PCode.VsCodeServer.InvalidPathOpenMode",
                $"Unknown host path open mode '{mode}'. Supported values: explorer, vscode.",
                logLevel: LogLevel.Warning);
        }

        var snapshot = await RequireSessionSnapshotAsync(sessionId);
        // No allowed-root filtering is applied here, so the path is resolved against the session
        // bases or taken as absolute, and then it only has to exist.
        var fullPath = ResolveChatLocalPathForOpen(snapshot, path, enforceAllowedRoots: false);
        // A folder is checked before a file. A path that is neither fails before the launcher is
        // called.
        HostPathKind? kind = Directory.Exists(fullPath)
            ? HostPathKind.Folder
            : File.Exists(fullPath)
                ? HostPathKind.File
                : null;
        if (kind is null)
        {
            throw new BusinessException(
                "PCode.VsCodeServer.ChatLocalPathNotFound",
                "The selected chat path does not exist in the current session workspace.",
                logLevel: LogLevel.Warning);
        }

        hostPathLauncher.Open(hostLaunchMode, kind.Value, fullPath);
    }

    private async Task<VsCodeServerLaunchResponseDto> OpenChatLocalPathInCodeServerAsync(
        SessionResponseDto snapshot,
        string? rawPath,
        string? currentInterfaceLanguage)
    {
        // As with the host open, roots are not enforced. A missing target raised by the project
        // service is mapped to a single not-found business error.
        var targetPath = ResolveChatLocalPathForOpen(snapshot, rawPath, enforceAllowedRoots: false);

        try
        {
            return await projectAppService.OpenResolvedPathInCodeServerAsync(
                targetPath,
                currentInterfaceLanguage);
        }
        catch (FileNotFoundException)
        {
            throw new BusinessException(
                "PCode.VsCodeServer.ChatLocalPathNotFound",
                "The selected chat path does not exist in the current session workspace.",
                logLevel: LogLevel.Warning);
        }
        catch (DirectoryNotFoundException)
        {
            throw new BusinessException(
                "PCode.VsCodeServer.ChatLocalPathNotFound",
                "The selected chat path does not exist in the current session workspace.",
                logLevel: LogLevel.Warning);
        }
    }

    /// <summary>
    /// Shared by the Code Server and host paths. It requires a non-blank path and builds the
    /// allowed-root list only when enforcement is requested.
    /// </summary>
    private static string ResolveChatLocalPathForOpen(
        SessionResponseDto snapshot,
        string? rawPath,
        bool enforceAllowedRoots = true)
    {
        var normalized = NormalizeRequiredChatLocalPath(rawPath);
        var allowedRoots = enforceAllowedRoots
            ? GetAllowedChatLocalPathRoots(snapshot)
            : null;
        return ResolveChatLocalPath(snapshot, normalized, allowedRoots);
    }

    /// <summary>
    /// Returns true only for chat sessions whose vault metadata parses and whose WorkspacePath
    /// normalizes to an existing rooted directory. workspacePath is empty whenever it returns
    /// false.
    /// </summary>
    private bool TryResolveResearchOutputVaultWorkspace(
        SessionResponseDto snapshot,
        out string workspacePath)
    {
        workspacePath = string.Empty;
        if (snapshot.Type != SessionType.Chat)
        {
            return false;
        }

        var vaultSnapshot = ResearchOutputVaultMetadata.Read(snapshot.Metadata);
        if (vaultSnapshot is null)
        {
            return false;
        }

        if (TryNormalizeExistingDirectory(
                vaultSnapshot.WorkspacePath,
                out var candidateWorkspacePath))
        {
            workspacePath = candidateWorkspacePath;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Resolves to a full path and requires it to exist as a directory. Malformed paths that make
    /// GetFullPath throw are treated as "not found" rather than as errors.
    /// </summary>
    private static bool TryNormalizeExistingDirectory(
        string candidatePath,
        out string normalizedPath)
    {
        normalizedPath = string.Empty;
        if (string.IsNullOrWhiteSpace(candidatePath))
        {
            return false;
        }

        try
        {
            var workspacePath = Path.GetFullPath(candidatePath.Trim());
            if (!Path.IsPathRooted(workspacePath) || !Directory.Exists(workspacePath))
            {
                return false;
            }

            normalizedPath = workspacePath;
            return true;
        }
        catch (Exception ex) when (ex is ArgumentException or NotSupportedException or PathTooLongException)
        {
            return false;
        }
    }

    private static string NormalizeRequiredChatLocalPath(string? rawPath)
    {
        var normalizedPath = rawPath?.Trim();
        if (string.IsNullOrWhiteSpace(normalizedPath))
        {
            throw new BusinessException(
                "PCode.VsCodeServer.ChatLocalPathRequired",
                "A chat local path is required for the chat-local-path target.",
                logLevel: LogLevel.Warning);
        }

        return normalizedPath;
    }

    private static string ResolveChatLocalPath(
        SessionResponseDto snapshot,
        string rawPath,
        IReadOnlyList<string>? allowedRoots)
    {
        if (TryNormalizeFileUriToLocalPath(rawPath, out var normalizedFileUriPath))
        {
            rawPath = normalizedFileUriPath;
        }

        if (IsAbsoluteLocalPath(rawPath))
        {
            if (allowedRoots is not null)
            {
                EnsureWithinAllowedRoots(rawPath, allowedRoots);
            }

            return NormalizeAbsoluteLocalPathForLaunch(rawPath);
        }

        return ResolveRelativeChatLocalPath(snapshot, rawPath, allowedRoots);
    }

    /// <summary>
    /// Tries each base in order and returns the first candidate that exists. If none exists, it
    /// returns the first candidate that passed the root filter, so a later existence check reports
    /// it as missing. With no usable candidate, the error depends on whether roots were enforced.
    /// </summary>
    private static string ResolveRelativeChatLocalPath(
        SessionResponseDto snapshot,
        string rawPath,
        IReadOnlyList<string>? allowedRoots)
    {
        var relativePath = NormalizeRelativeChatLocalPath(rawPath);
        string? firstCandidate = null;

        foreach (var baseRoot in GetRelativeChatLocalPathBases(snapshot))
        {
            var candidatePath = Path.GetFullPath(
                Path.Combine(baseRoot, relativePath));
            if (allowedRoots is not null &&
                !IsWithinAllowedRoots(candidatePath, allowedRoots))
            {
                continue;
            }

            // Keeps the earliest in-bounds candidate as the fallback, which makes base order
            // decide the result for paths that do not exist yet.
            firstCandidate ??= candidatePath;
            if (Directory.Exists(candidatePath) ||
                File.Exists(candidatePath))
            {
                return candidatePath;
            }
        }

        if (firstCandidate is not null)
        {
            return firstCandidate;
        }

        if (allowedRoots is null)
        {
            throw new BusinessException(
                "PCode.VsCodeServer.ChatLocalPathNotFound",
                "The selected chat path does not exist in the current session workspace.",
                logLevel: LogLevel.Warning);
        }

        throw new BusinessException(
            "PCode.VsCodeServer.ChatLocalPathOutsideAllowedRoots",
            "The selected chat path is outside the current session workspace.",
            logLevel: LogLevel.Warning);
    }

    /// <summary>
    /// Allowed roots are the working directory, the project path and, for proposals, the proposal
    /// folder, deduplicated case-insensitively after full-path normalization. Target repository
    /// roots are not listed because GetTargetRepositoryRoots only accepts paths under the project
    /// path.
    /// </summary>
    private static IReadOnlyList<string> GetAllowedChatLocalPathRoots(
        SessionResponseDto snapshot)
    {
        var roots = new List<string>();
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        AddAllowedRoot(roots, seen, snapshot.WorkingDirectory);
        AddAllowedRoot(roots, seen, snapshot.ProjectPath);

        var proposalRoot = GetProposalRoot(snapshot);
        if (proposalRoot is not null)
        {
            AddAllowedRoot(roots, seen, proposalRoot);
        }

        return roots;
    }

    /// <summary>
    /// Relative paths are tried first against the proposal folder, then the working directory, the
    /// project path and each target repository. For example, "tasks.md" in a proposal session
    /// resolves under openspec/changes/&lt;name&gt; before the project root.
    /// </summary>
    private static IReadOnlyList<string> GetRelativeChatLocalPathBases(
        SessionResponseDto snapshot)
    {
        var roots = new List<string>();
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        var proposalRoot = GetProposalRoot(snapshot);
        if (proposalRoot is not null)
        {
            AddAllowedRoot(roots, seen, proposalRoot);
        }

        AddAllowedRoot(roots, seen, snapshot.WorkingDirectory);
        AddAllowedRoot(roots, seen, snapshot.ProjectPath);
        foreach (var targetRepositoryRoot in GetTargetRepositoryRoots(snapshot))
        {
            AddAllowedRoot(roots, seen, targetRepositoryRoot);
        }
        return roots;
    }

    /// <summary>
    /// Reads "targetRepositories" from the metadata JSON, expecting an array of objects with a
    /// string "path". Only relative paths that stay inside the project path are kept. With
    /// ProjectPath /repo, "libs/core" gives /repo/libs/core, while "../other" and "/abs" are
    /// dropped. Malformed JSON yields an empty list.
    /// </summary>
    private static IReadOnlyList<string> GetTargetRepositoryRoots(
        SessionResponseDto snapshot)
    {
        var roots = new List<string>();
        if (string.IsNullOrWhiteSpace(snapshot.ProjectPath) ||
            string.IsNullOrWhiteSpace(snapshot.Metadata))
        {
            return roots;
        }

        try
        {
            using var document = JsonDocument.Parse(snapshot.Metadata);
            if (document.RootElement.ValueKind != JsonValueKind.Object ||
                !document.RootElement.TryGetProperty(
                    "targetRepositories",
                    out var targetRepositories) ||
                targetRepositories.ValueKind != JsonValueKind.Array)
            {
                return roots;
            }

            var baseRoot = Path.GetFullPath(snapshot.ProjectPath);
            foreach (var target in targetRepositories.EnumerateArray())
            {
                if (target.ValueKind != JsonValueKind.Object ||
                    !target.TryGetProperty("path", out var pathElement) ||
                    pathElement.ValueKind != JsonValueKind.String)
                {
                    continue;
                }

                var rawPath = pathElement.GetString()?.Trim();
                if (string.IsNullOrEmpty(rawPath) || Path.IsPathRooted(rawPath))
                {
                    continue;
                }

                var candidatePath = Path.GetFullPath(Path.Combine(baseRoot, rawPath));
                if (IsWithinAllowedRoots(candidatePath, [baseRoot]))
                {
                    roots.Add(candidatePath);
                }
            }
        }
        catch (JsonException)
        {
        }

        return roots;
    }

    /// <summary>
    /// The proposal folder is always under the project path, never under the working directory, and
    /// exists only when the session is a proposal with a non-blank name.
    /// </summary>
    private static string? GetProposalRoot(SessionResponseDto snapshot)
    {
        if (snapshot.Type != SessionType.Proposal)
        {
            return null;
        }

        var proposalName = snapshot.ProposalName?.Trim();
        if (string.IsNullOrWhiteSpace(proposalName) ||
            string.IsNullOrWhiteSpace(snapshot.ProjectPath))
        {
            return null;
        }

        return Path.Combine(
            Path.GetFullPath(snapshot.ProjectPath),
            "openspec",
            "changes",
            proposalName);
    }

    /// <summary>
    /// Normalizes the candidate to a full path before the set check, so the same folder written two
    /// ways is added only once. Blank candidates are skipped.
    /// </summary>
    private static void AddAllowedRoot(
        ICollection<string> roots,
        ISet<string> seen,
        string? candidateRoot)
    {
        if (string.IsNullOrWhiteSpace(candidateRoot))
        {
            return;
        }

        var normalizedRoot = Path.GetFullPath(candidateRoot);
        if (seen.Add(normalizedRoot))
        {
            roots.Add(normalizedRoot);
        }
    }

    private static bool TryNormalizeFileUriToLocalPath(
        string rawPath,
        out string localPath)
    {
        localPath = string.Empty;
        if (!rawPath.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        if (!Uri.TryCreate(rawPath, UriKind.Absolute, out var fileUri) || !fileUri.IsFile)
        {
            return false;
        }

        if (TryNormalizeWindowsBrowserPathToLocalPath(
                Uri.UnescapeDataString(fileUri.AbsolutePath),
                out var normalizedWindowsPath))
        {
            localPath = normalizedWindowsPath;
            return true;
        }

        localPath = fileUri.LocalPath;
        return !string.IsNullOrWhiteSpace(localPath);
    }

    /// <summary>
    /// Converts a browser-style path such as "/c:/Users/a.png" to "C:/Users/a.png", using
    /// backslashes when running on Windows. The drive letter is upper-cased.
    /// </summary>
    private static bool TryNormalizeWindowsBrowserPathToLocalPath(
        string path,
        out string windowsPath)
    {
        windowsPath = string.Empty;

        var normalized = path.Trim();
        if (normalized.Length >= 4 &&
            normalized[0] == '/' &&
            char.IsAsciiLetter(normalized[1]) &&
            normalized[2] == ':' &&
            normalized[3] == '/')
        {
            windowsPath = $"{char.ToUpperInvariant(normalized[1])}:{normalized[3..]}";
            windowsPath = OperatingSystem.IsWindows()
                ? windowsPath.Replace('/', '\\')
                : windowsPath;
            return true;
        }

        return false;
    }

    private static bool IsAbsoluteLocalPath(string path)
    {
        return Path.IsPathRooted(path) || IsWindowsDriveAbsolutePath(path);
    }

    /// <summary>
    /// Detects "X:\" or "X:/" drive paths by their characters alone, so they are recognized as
    /// absolute even on platforms where Path.IsPathRooted would not.
    /// </summary>
    private static bool IsWindowsDriveAbsolutePath(string path)
    {
        var normalized = path.Trim();
        return normalized.Length >= 3 &&
               char.IsAsciiLetter(normalized[0]) &&
               normalized[1] == ':' &&
               (normalized[2] == '\\' || normalized[2] == '/');
    }

    /// <summary>
    /// Converts both separator styles to the platform separator and strips leading separators, so
    /// Path.Combine keeps the base instead of treating the input as rooted.
    /// </summary>
    private static string NormalizeRelativeChatLocalPath(string rawPath)
    {
        return rawPath.Trim()
            .Replace('\\', Path.DirectorySeparatorChar)
            .Replace('/', Path.DirectorySeparatorChar)
            .TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
    }

    /// <summary>
    /// On non-Windows hosts, a drive path is kept as text with forward slashes, for example
    /// "c:\a\b" becomes "C:/a/b", because GetFullPath there would treat it as relative to the
    /// current directory.
    /// </summary>
    private static string NormalizeAbsoluteLocalPathForLaunch(string rawPath)
    {
        if (IsWindowsDriveAbsolutePath(rawPath))
        {
            var normalized = rawPath.Trim();
            if (!OperatingSystem.IsWindows())
            {
                return $"{char.ToUpperInvariant(normalized[0])}:{normalized[2..].Replace('\\', '/')}";
            }

            return Path.GetFullPath(normalized);
        }

        return Path.GetFullPath(rawPath);
    }

    private static void EnsureWithinAllowedRoots(string path, IReadOnlyList<string> allowedRoots)
    {
        if (IsWithinAllowedRoots(path, allowedRoots))
        {
            return;
        }

        throw new BusinessException(
            "PCode.VsCodeServer.ChatLocalPathOutsideAllowedRoots",
            "The selected chat path is outside the current session workspace.",
            logLevel: LogLevel.Warning);
    }

    /// <summary>
    /// A path is inside a root when it equals the root or starts with the root plus "/". The
    /// separator stops "/repo-old" from matching root "/repo". Matching always ignores case.
    /// </summary>
    private static bool IsWithinAllowedRoots(string path, IReadOnlyList<string> allowedRoots)
    {
        var normalizedPath = NormalizePathForBoundaryCheck(path);

        foreach (var root in allowedRoots)
        {
            var normalizedRoot = NormalizePathForBoundaryCheck(root);
            if (string.Equals(normalizedPath, normalizedRoot, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            if (normalizedPath.StartsWith(normalizedRoot + "/", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Normalizes to forward slashes without a trailing slash, so "C:\\" becomes "C:" and "C:\\a\\"
    /// becomes "C:/a". On Unix the root "/" becomes an empty string, so the prefix test then
    /// matches every absolute path.
    /// </summary>
    private static string NormalizePathForBoundaryCheck(string path)
    {
        if (IsWindowsDriveAbsolutePath(path))
        {
            var normalized = path.Trim().Replace('\\', '/');
            var remainder = normalized[2..].TrimStart('/');
            return string.IsNullOrEmpty(remainder)
                ? $"{char.ToUpperInvariant(normalized[0])}:"
                : $"{char.ToUpperInvariant(normalized[0])}:/{remainder}".TrimEnd('/');
        }

        return Path.GetFullPath(path)
            .Replace('\\', '/')
            .TrimEnd('/');
    }
}

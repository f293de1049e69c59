/*
 * Builds a catalog of DLC packages found under a configured root directory, turning each scanned
 * candidate into one entry with a load status, lifecycle state, host enablement label, content
 * mounts and diagnostics. WarmupAsync and GetSnapshotAsync share one lazily built snapshot,
 * guarded by a semaphore so that loading normally runs once. A candidate with a manifest is read,
 * checked for runtime and host compatibility and integrity-checked. A candidate without one has
 * its DLLs tried in turn. Both paths end by loading an assembly into its own load context,
 * creating the contract type, merging descriptors and verifying a packaged grant, after which the
 * instance is disposed and the context unloaded.
 */
using System.Reflection;
using System.Text.Json;
using System.Security.Cryptography;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace CalsaBex.Dlc;

/// <summary>
/// Scans DLC candidates and returns normalized catalog entries ready for host registration.
/// </summary>
public sealed class DlcCatalogService : IDlcCatalogService
{
    private readonly IOptions<DlcOptions> _options;
    private readonly DlcGrantSignatureVerifier _signatureVerifier;
    private readonly ILogger<DlcCatalogService> _logger;
    /// <summary>
    /// A count of one lets a single caller build the snapshot while concurrent callers wait for it.
    /// </summary>
    private readonly SemaphoreSlim _initializationLock = new(1, 1);
    /// <summary>
    /// Stays null until a load completes and is then reused by every later call; nothing in this
    /// class resets it.
    /// </summary>
    private DlcCatalogSnapshot? _snapshot;

    public DlcCatalogService(
        IOptions<DlcOptions> options,
        DlcGrantSignatureVerifier signatureVerifier,
        ILogger<DlcCatalogService> logger)
    {
        _options = options;
        _signatureVerifier = signatureVerifier;
        _logger = logger;
    }

    public Task<DlcCatalogSnapshot> WarmupAsync(CancellationToken cancellationToken = default)
    {
        return EnsureSnapshotAsync(cancellationToken);
    }

    public Task<DlcCatalogSnapshot> GetSnapshotAsync(CancellationToken cancellationToken = default)
    {
        return EnsureSnapshotAsync(cancellationToken);
    }

    private async Task<DlcCatalogSnapshot> EnsureSnapshotAsync(CancellationToken cancellationToken)
    {
        // The fast path skips the lock once a snapshot exists, so warm callers never wait on the
        // semaphore.
        if (_snapshot is not null)
        {
            return _snapshot;
        }

        // The wait sits outside the try, so a cancelled wait throws before the lock is held and
        // Release is not called on a semaphore this caller never acquired.
        await _initializationLock.WaitAsync(cancellationToken);

        try
        {
            // The null-coalescing assignment re-checks under the lock, so a caller that queued
            // behind the first loader reuses its result instead of scanning again. If loading
            // throws, the field stays null and the next call retries.
            _snapshot ??= await LoadSnapshotAsync(cancellationToken);
            return _snapshot;
        }
        finally
        {
            _initializationLock.Release();
        }
    }

    /// <summary>
    /// Builds the whole snapshot in one pass: it resolves the root and runtime environment once,
    /// then converts each scanned candidate into an entry in scan order.
    /// </summary>
    private async Task<DlcCatalogSnapshot> LoadSnapshotAsync(CancellationToken cancellationToken)
    {
        var options = _options.Value;
        var rootDirectory = options.ResolveRootDirectory();
        var runtimeEnvironment = DlcRuntimeEnvironment.Resolve(options);

        // A missing root is a normal state and yields the shared empty snapshot rather than an
        // error.
        if (!Directory.Exists(rootDirectory))
        {
            _logger.LogInformation("DLC root directory '{RootDirectory}' does not exist. Continuing with an empty DLC catalog.", rootDirectory);
            return DlcCatalogSnapshot.Empty;
        }

        var entries = new List<DlcCatalogEntry>();
        foreach (var candidate in DlcDirectoryScanner.Scan(rootDirectory))
        {
            // Cancellation is checked between candidates. A cancelled scan throws away the entries
            // built so far, and no partial snapshot is stored.
            cancellationToken.ThrowIfCancellationRequested();

            var entry = await LoadCandidateAsync(candidate, runtimeEnvironment, cancellationToken);
            entries.Add(entry);

            _logger.LogInformation(
                "DLC candidate '{CandidateName}' resolved as {Status}/{LifecycleState} ({SourceFormat}). Enabled={IsEnabled}. Failure={FailureReason}",
                entry.CandidateName,
                entry.Status,
                entry.LifecycleState,
                entry.SourceFormat,
                entry.IsEnabled,
                entry.FailureReason ?? "<none>");
        }

        return new DlcCatalogSnapshot(entries);
    }

    /// <summary>
    /// Chooses the loading path for one candidate. A manifest path takes precedence, so a directory
    /// that has dlc.json never falls back to probing its DLLs.
    /// </summary>
    private async Task<DlcCatalogEntry> LoadCandidateAsync(
        DlcCandidate candidate,
        DlcRuntimeEnvironment runtimeEnvironment,
        CancellationToken cancellationToken)
    {
        if (!string.IsNullOrWhiteSpace(candidate.ManifestPath))
        {
            return await LoadManifestCandidateAsync(candidate, runtimeEnvironment, cancellationToken);
        }

        // Legacy candidates need at least one DLL. This guard also ensures the legacy loop below
        // runs at least once.
        if (candidate.AssemblyPaths.Count == 0)
        {
            return CreateFailedEntry(
                candidate,
                DlcSourceFormat.LegacyDirectory,
                DlcLoadStatus.MissingEntryAssembly,
                DlcLifecycleState.Failed,
                $"No entry assembly was found in '{candidate.DirectoryPath}'.");
        }

        _logger.LogDebug(
            "DLC candidate '{CandidateName}' uses legacy DLL directory discovery. Add 'dlc.json' to migrate to the manifest-backed format.",
            candidate.Name);

        return await LoadLegacyCandidateAsync(candidate, runtimeEnvironment, cancellationToken);
    }

    /// <summary>
    /// Runs manifest checks in a fixed order: parse, dlcId, entryAssembly, runtime support, host
    /// compatibility, path resolution, file existence, file integrity, enabled flag. The first
    /// failing check decides the status, so a manifest that is both incompatible and missing its
    /// DLL reports Incompatible.
    /// </summary>
    private async Task<DlcCatalogEntry> LoadManifestCandidateAsync(
        DlcCandidate candidate,
        DlcRuntimeEnvironment runtimeEnvironment,
        CancellationToken cancellationToken)
    {
        var manifestRead = await TryReadManifestAsync(candidate.ManifestPath!, cancellationToken);
        if (!manifestRead.success)
        {
            return CreateFailedEntry(
                candidate,
                DlcSourceFormat.ManifestBacked,
                DlcLoadStatus.InvalidManifest,
                DlcLifecycleState.Failed,
                manifestRead.failureReason!,
                manifestPath: candidate.ManifestPath);
        }

        var manifest = manifestRead.manifest!;
        // A blank dlcId is rejected here, but the failed entry still gets a descriptor, because
        // CreateDescriptorFromManifest falls back to the candidate name.
        if (string.IsNullOrWhiteSpace(manifest.DlcId))
        {
            return CreateFailedEntry(
                candidate,
                DlcSourceFormat.ManifestBacked,
                DlcLoadStatus.InvalidManifest,
                DlcLifecycleState.Failed,
                $"Manifest '{candidate.ManifestPath}' is missing 'dlcId'.",
                manifestPath: candidate.ManifestPath,
                manifest: manifest);
        }

        if (string.IsNullOrWhiteSpace(manifest.EntryAssembly))
        {
            return CreateFailedEntry(
                candidate,
                DlcSourceFormat.ManifestBacked,
                DlcLoadStatus.InvalidManifest,
                DlcLifecycleState.Failed,
                $"Manifest '{candidate.ManifestPath}' is missing 'entryAssembly'.",
                manifestPath: candidate.ManifestPath,
                manifest: manifest);
        }

        // Compatibility failures return early, so an incompatible DLC's assembly is never loaded
        // and none of its code runs.
        if (!runtimeEnvironment.IsRuntimeSupported(manifest))
        {
            return CreateManifestDescriptorEntry(
                candidate,
                manifest,
                DlcLoadStatus.Incompatible,
                DlcLifecycleState.Failed,
                $"DLC '{manifest.DlcId}' does not support runtime '{runtimeEnvironment.RuntimeKey}'.");
        }

        if (!runtimeEnvironment.TryValidateHostCompatibility(manifest, out var hostCompatibilityFailure))
        {
            return CreateManifestDescriptorEntry(
                candidate,
                manifest,
                DlcLoadStatus.Incompatible,
                DlcLifecycleState.Failed,
                hostCompatibilityFailure!);
        }

        // ResolveCandidatePath throws when entryAssembly points outside the candidate directory,
        // for example "../other.dll". That exception's message becomes the InvalidManifest reason.
        string entryAssemblyPath;
        try
        {
            entryAssemblyPath = ResolveCandidatePath(candidate.DirectoryPath, manifest.EntryAssembly);
        }
        catch (Exception ex)
        {
            return CreateManifestDescriptorEntry(
                candidate,
                manifest,
                DlcLoadStatus.InvalidManifest,
                DlcLifecycleState.Failed,
                ex.Message);
        }

        if (!File.Exists(entryAssemblyPath))
        {
            return CreateManifestDescriptorEntry(
                candidate,
                manifest,
                DlcLoadStatus.MissingEntryAssembly,
                DlcLifecycleState.Failed,
                $"Manifest entry assembly '{manifest.EntryAssembly}' was not found in '{candidate.DirectoryPath}'.",
                entryAssemblyPath);
        }

        // The files manifest is optional. When it is absent, no size or checksum checks run for
        // this candidate.
        if (candidate.FilesManifestPath is not null)
        {
            var manifestIntegrity = await VerifyFilesManifestAsync(candidate, manifest, entryAssemblyPath, cancellationToken);
            if (!manifestIntegrity.success)
            {
                return CreateManifestDescriptorEntry(
                    candidate,
                    manifest,
                    DlcLoadStatus.IntegrityCheckFailed,
                    DlcLifecycleState.Failed,
                    manifestIntegrity.failureReason!,
                    entryAssemblyPath);
            }
        }

        // The disabled check comes after the integrity checks, so a DLC disabled by its manifest
        // is still validated but its assembly is never loaded. This produces lifecycle Disabled
        // and host state "disabled-manifest".
        if (!manifest.EnabledByDefault)
        {
            return CreateManifestDescriptorEntry(
                candidate,
                manifest,
                DlcLoadStatus.Disabled,
                DlcLifecycleState.Disabled,
                "DLC is disabled by manifest metadata.",
                entryAssemblyPath);
        }

        return await LoadAssemblyCandidateAsync(
            candidate,
            DlcSourceFormat.ManifestBacked,
            manifest,
            entryAssemblyPath,
            cancellationToken);
    }

    /// <summary>
    /// Tries each DLL in AssemblyPaths order. It stops at the first attempt that either enables or
    /// gets its grant rejected, so a rejected grant ends the search instead of moving on to the
    /// next DLL.
    /// </summary>
    private async Task<DlcCatalogEntry> LoadLegacyCandidateAsync(
        DlcCandidate candidate,
        DlcRuntimeEnvironment runtimeEnvironment,
        CancellationToken cancellationToken)
    {
        var lastFailureStatus = DlcLoadStatus.InvalidContract;
        string? lastFailureReason = null;
        string? attemptedAssemblyPath = null;

        foreach (var assemblyPath in candidate.AssemblyPaths)
        {
            attemptedAssemblyPath = assemblyPath;
            var attempt = await LoadAssemblyCandidateAsync(
                candidate,
                DlcSourceFormat.LegacyDirectory,
                manifest: null,
                assemblyPath,
                cancellationToken,
                swallowFailures: true);

            if (attempt.Status is DlcLoadStatus.Enabled or DlcLoadStatus.GrantRejected)
            {
                return attempt;
            }

            // Only the latest attempt's status and reason are kept, so the final entry reports why
            // the last DLL failed, not the first.
            lastFailureStatus = attempt.Status;
            lastFailureReason = attempt.FailureReason;
        }

        // The returned entry is rebuilt with no manifest, so its Descriptor is null even if an
        // attempt had read one from the instance.
        return CreateFailedEntry(
            candidate,
            DlcSourceFormat.LegacyDirectory,
            lastFailureStatus,
            DlcLifecycleState.Failed,
            lastFailureReason,
            entryAssemblyPath: attemptedAssemblyPath);
    }

    /// <summary>
    /// Loads one assembly in a fresh load context and takes it through every runtime check. Any
    /// exception becomes a failure entry, and the instance and context are released in the finally
    /// block whatever the outcome.
    /// </summary>
    private async Task<DlcCatalogEntry> LoadAssemblyCandidateAsync(
        DlcCandidate candidate,
        DlcSourceFormat sourceFormat,
        DlcManifest? manifest,
        string assemblyPath,
        CancellationToken cancellationToken,
        bool swallowFailures = false)
    {
        IPCodeDlc? instance = null;
        var loadContext = new DlcAssemblyLoadContext(candidate.DirectoryPath, assemblyPath);

        try
        {
            _logger.LogDebug(
                "Loading DLC candidate '{CandidateName}' from '{AssemblyPath}' in isolated AssemblyLoadContext.",
                candidate.Name,
                assemblyPath);

            var assembly = loadContext.LoadFromAssemblyPath(assemblyPath);

            // Picks the first exported concrete type that implements IPCodeDlc and has a public
            // parameterless constructor. Reflection does not fix the order of exported types, so
            // an assembly with several matches gives no set choice.
            var type = assembly
                .GetExportedTypes()
                .FirstOrDefault(static type => typeof(IPCodeDlc).IsAssignableFrom(type)
                    && type is { IsAbstract: false, IsInterface: false }
                    && type.GetConstructor(Type.EmptyTypes) is not null);

            if (type is null)
            {
                return CreateEntry(
                    candidate,
                    sourceFormat,
                    manifest,
                    assemblyPath,
                    CreateDescriptorFromManifest(manifest, candidate.Name),
                    DlcLoadStatus.InvalidContract,
                    DlcLifecycleState.Failed,
                    $"Assembly '{Path.GetFileName(assemblyPath)}' does not implement {nameof(IPCodeDlc)}.");
            }

            instance = Activator.CreateInstance(type) as IPCodeDlc;
            if (instance is null)
            {
                return CreateEntry(
                    candidate,
                    sourceFormat,
                    manifest,
                    assemblyPath,
                    CreateDescriptorFromManifest(manifest, candidate.Name),
                    DlcLoadStatus.InvalidContract,
                    DlcLifecycleState.Failed,
                    $"Assembly '{Path.GetFileName(assemblyPath)}' could not be instantiated as {nameof(IPCodeDlc)}.");
            }

            // DLC code first runs here. Its descriptor is read only after initialization, and any
            // exception from it falls through to the catch below.
            await instance.InitializeAsync(cancellationToken);

            // Values the instance reports win when they are non-blank, and manifest values or the
            // candidate name fill the gaps.
            var descriptor = MergeDescriptor(manifest, instance.Descriptor, candidate.Name);

            // A mismatch with the manifest fails the entry as InvalidManifest before any grant is
            // read.
            if (!ValidateManifestDescriptorConsistency(manifest, descriptor, out var manifestIntegrityFailure))
            {
                return CreateEntry(
                    candidate,
                    sourceFormat,
                    manifest,
                    assemblyPath,
                    descriptor,
                    DlcLoadStatus.InvalidManifest,
                    DlcLifecycleState.Failed,
                    manifestIntegrityFailure!);
            }

            // Any reason string from the grant reader means rejection, which covers both a
            // required grant file that is missing and one that cannot be parsed.
            var grantRead = await TryReadPackagedGrantAsync(candidate, manifest, descriptor, cancellationToken);
            if (!string.IsNullOrWhiteSpace(grantRead.failureReason))
            {
                return CreateEntry(
                    candidate,
                    sourceFormat,
                    manifest,
                    assemblyPath,
                    descriptor,
                    DlcLoadStatus.GrantRejected,
                    DlcLifecycleState.Rejected,
                    grantRead.failureReason!);
            }

            VerifiedDlcGrant? verifiedGrant;
            string? grantFailureReason;

            // The envelope may be null when no grant file exists and none is required; the
            // verifier decides that case. No expected host signature is supplied.
            if (!_signatureVerifier.TryVerify(
                descriptor,
                grantRead.grantEnvelope,
                expectedHostSig: null,
                out verifiedGrant,
                out grantFailureReason))
            {
                return CreateEntry(
                    candidate,
                    sourceFormat,
                    manifest,
                    assemblyPath,
                    descriptor,
                    DlcLoadStatus.GrantRejected,
                    DlcLifecycleState.Rejected,
                    grantFailureReason!);
            }

            // Runs only when the manifest names a grant type and the verifier returned a grant.
            // The types must match exactly, with ordinal comparison.
            if (manifest is not null
                && !string.IsNullOrWhiteSpace(manifest.GrantType)
                && verifiedGrant is not null
                && !string.Equals(manifest.GrantType, verifiedGrant.Envelope.GrantType, StringComparison.Ordinal))
            {
                return CreateEntry(
                    candidate,
                    sourceFormat,
                    manifest,
                    assemblyPath,
                    descriptor,
                    DlcLoadStatus.InvalidManifest,
                    DlcLifecycleState.Failed,
                    $"Manifest grantType '{manifest.GrantType}' does not match returned grant '{verifiedGrant.Envelope.GrantType}'.");
            }

            // This is the only path that sets isEnabled and attaches the verified grant; every
            // other return leaves the entry disabled.
            return CreateEntry(
                candidate,
                sourceFormat,
                manifest,
                assemblyPath,
                descriptor,
                DlcLoadStatus.Enabled,
                DlcLifecycleState.Enabled,
                failureReason: null,
                verifiedGrant,
                isEnabled: true);
        }
        catch (Exception ex)
        {
            // Maps the exception type to a status, so that missing or unloadable dependencies can
            // be told apart from other failures.
            var status = DetermineFailureStatus(ex);
            _logger.LogError(ex, "Failed to load DLC candidate '{CandidateName}' from '{AssemblyPath}' in isolated AssemblyLoadContext.", candidate.Name, assemblyPath);

            var failureEntry = CreateEntry(
                candidate,
                sourceFormat,
                manifest,
                assemblyPath,
                CreateDescriptorFromManifest(manifest, candidate.Name),
                status,
                DlcLifecycleState.Failed,
                ex.Message);

            return swallowFailures ? failureEntry : failureEntry;
        }
        finally
        {
            // The finally block runs on every return. It disposes an instance that was created,
            // preferring async disposal, and then unloads the context, so no DLC instance outlives
            // the scan.
            if (instance is IAsyncDisposable asyncDisposable)
            {
                await asyncDisposable.DisposeAsync();
            }
            else if (instance is IDisposable disposable)
            {
                disposable.Dispose();
            }

            _logger.LogDebug(
                "Unloading isolated AssemblyLoadContext for DLC candidate '{CandidateName}'.",
                candidate.Name);

            loadContext.Unload();
        }
    }

    [System.Reflection.Obfuscation(Feature = "ultra", Exclude = false)]
    private async Task<(DlcGrantEnvelope? grantEnvelope, string? failureReason)> TryReadPackagedGrantAsync(
        DlcCandidate candidate,
        DlcManifest? manifest,
        DlcDescriptor descriptor,
        CancellationToken cancellationToken)
    {
        // With no grant file present, the grant is required only when the manifest names a grant
        // type or the dlcId has a known definition. Otherwise the result is (null, null): no
        // envelope and no failure.
        if (string.IsNullOrWhiteSpace(candidate.GrantEnvelopePath))
        {
            if (RequiresPackagedGrant(descriptor, manifest))
            {
                return (null, $"DLC '{descriptor.DlcId}' is missing packaged grant file 'grant.json'.");
            }

            return (null, null);
        }

        try
        {
            await using var stream = File.OpenRead(candidate.GrantEnvelopePath);
            // Property names match case-insensitively. A file holding the JSON literal null
            // deserializes to null and is reported below.
            var grantEnvelope = await JsonSerializer.DeserializeAsync<DlcGrantEnvelope>(
                stream,
                new JsonSerializerOptions { PropertyNameCaseInsensitive = true },
                cancellationToken);

            if (grantEnvelope is null)
            {
                return (null, $"Grant file '{candidate.GrantEnvelopePath}' is empty or invalid JSON.");
            }

            return (grantEnvelope, null);
        }
        catch (Exception ex)
        {
            // Read and parse errors become a reason string rather than an exception, so a
            // malformed grant.json yields GrantRejected instead of Failed.
            return (null, $"Failed to read packaged grant '{candidate.GrantEnvelopePath}': {ex.Message}");
        }
    }

    [System.Reflection.Obfuscation(Feature = "ultra", Exclude = false)]
    private Task<(VerifiedDlcTrustContext? verifiedGrant, DlcGrantEnvelope? grantEnvelope, string? failureReason)> PerformTrustHandshakeAsync(
        DlcDescriptor descriptor,
        IPCodeDlc instance,
        DlcRuntimeEnvironment runtimeEnvironment,
        CancellationToken cancellationToken)
    {
        return Task.FromResult<(VerifiedDlcTrustContext? verifiedGrant, DlcGrantEnvelope? grantEnvelope, string? failureReason)>(
            (null, null, "Runtime mutual recognition is disabled; packaged offline grant is required."));
    }

    /// <summary>
    /// For example, a manifest with grantType "x" needs a grant file, and so does a legacy DLC
    /// whose dlcId appears in KnownDlcGrantDefinitions.
    /// </summary>
    private static bool RequiresPackagedGrant(DlcDescriptor descriptor, DlcManifest? manifest)
    {
        return !string.IsNullOrWhiteSpace(manifest?.GrantType)
            || KnownDlcGrantDefinitions.TryGetDlcDefinition(descriptor.DlcId, out _);
    }

    /// <summary>
    /// Builds a disabled entry with no grant. Its descriptor is null when no manifest was parsed,
    /// as in legacy failures and unreadable manifests.
    /// </summary>
    private static DlcCatalogEntry CreateFailedEntry(
        DlcCandidate candidate,
        DlcSourceFormat sourceFormat,
        DlcLoadStatus status,
        DlcLifecycleState lifecycleState,
        string? failureReason,
        string? entryAssemblyPath = null,
        string? manifestPath = null,
        DlcManifest? manifest = null)
    {
        return CreateEntry(
            candidate,
            sourceFormat,
            manifest,
            entryAssemblyPath,
            CreateDescriptorFromManifest(manifest, candidate.Name),
            status,
            lifecycleState,
            failureReason,
            verifiedGrant: null,
            isEnabled: false,
            manifestPath: manifestPath);
    }

    /// <summary>
    /// Used once the manifest has been parsed. It always labels the entry ManifestBacked and takes
    /// the manifest path from the candidate.
    /// </summary>
    private static DlcCatalogEntry CreateManifestDescriptorEntry(
        DlcCandidate candidate,
        DlcManifest manifest,
        DlcLoadStatus status,
        DlcLifecycleState lifecycleState,
        string? failureReason,
        string? entryAssemblyPath = null,
        bool isEnabled = false)
    {
        return CreateEntry(
            candidate,
            DlcSourceFormat.ManifestBacked,
            manifest,
            entryAssemblyPath,
            CreateDescriptorFromManifest(manifest, candidate.Name),
            status,
            lifecycleState,
            failureReason,
            verifiedGrant: null,
            isEnabled: isEnabled,
            manifestPath: candidate.ManifestPath);
    }

    /// <summary>
    /// Single place where entries are assembled. EnabledByDefault is taken as true when there is no
    /// manifest, so legacy failures map to "failed" rather than "disabled-manifest".
    /// </summary>
    private static DlcCatalogEntry CreateEntry(
        DlcCandidate candidate,
        DlcSourceFormat sourceFormat,
        DlcManifest? manifest,
        string? entryAssemblyPath,
        DlcDescriptor? manifestDescriptor,
        DlcLoadStatus status,
        DlcLifecycleState lifecycleState,
        string? failureReason,
        VerifiedDlcGrant? verifiedGrant = null,
        bool isEnabled = false,
        string? manifestPath = null)
    {
        return new DlcCatalogEntry
        {
            CandidateName = candidate.Name,
            DirectoryPath = candidate.DirectoryPath,
            ManifestPath = manifestPath ?? candidate.ManifestPath,
            EntryAssemblyPath = entryAssemblyPath,
            SourceFormat = sourceFormat,
            Manifest = manifest,
            Descriptor = manifestDescriptor,
            Status = status,
            LifecycleState = lifecycleState,
            EnabledByDefault = manifest?.EnabledByDefault ?? true,
            IsEnabled = isEnabled,
            HostEnablementState = ResolveHostEnablementState(lifecycleState, isEnabled, manifest?.EnabledByDefault ?? true),
            FailureReason = failureReason,
            VerifiedGrant = verifiedGrant,
            ContentMounts = BuildContentMounts(candidate.DirectoryPath, manifest, isEnabled),
            Diagnostics = BuildDiagnostics(failureReason)
        };
    }

    /// <summary>
    /// Builds one mount per declared content collection, even when the collection is invalid, so
    /// that its problems stay visible as diagnostics.
    /// </summary>
    private static IReadOnlyList<DlcContentMount> BuildContentMounts(
        string directoryPath,
        DlcManifest? manifest,
        bool isEnabled)
    {
        if (manifest?.ContentCollections is null || manifest.ContentCollections.Count == 0)
        {
            return [];
        }

        var mounts = new List<DlcContentMount>();
        foreach (var collection in manifest.ContentCollections)
        {
            var diagnostics = new List<DlcCatalogDiagnostic>();
            var name = collection.Name.Trim();
            // Backslashes become forward slashes. For example, "content\\maps" is stored as
            // "content/maps" and resolves under the candidate directory.
            var relativePath = collection.RelativePath.Trim().Replace('\\', '/');
            var schemaVersion = collection.SchemaVersion.Trim();

            if (string.IsNullOrWhiteSpace(name))
            {
                diagnostics.Add(new DlcCatalogDiagnostic
                {
                    Code = "content-collection-name-missing",
                    Message = "DLC content collection is missing name."
                });
            }

            if (string.IsNullOrWhiteSpace(relativePath))
            {
                diagnostics.Add(new DlcCatalogDiagnostic
                {
                    Code = "content-collection-relative-path-missing",
                    Message = $"DLC content collection '{name}' is missing relativePath."
                });
            }

            if (string.IsNullOrWhiteSpace(schemaVersion))
            {
                diagnostics.Add(new DlcCatalogDiagnostic
                {
                    Code = "content-collection-schema-version-missing",
                    Message = $"DLC content collection '{name}' is missing schemaVersion."
                });
            }

            // The candidate directory itself is the root when no relative path is given or when
            // resolving the path fails.
            var rootPath = directoryPath;
            if (!string.IsNullOrWhiteSpace(relativePath))
            {
                try
                {
                    rootPath = ResolveCandidatePath(directoryPath, relativePath);
                }
                catch (Exception ex)
                {
                    diagnostics.Add(new DlcCatalogDiagnostic
                    {
                        Code = "content-collection-relative-path-invalid",
                        Message = ex.Message
                    });
                }
            }

            // Existence is checked only when no other problem was found, so a missing name or an
            // escaping path does not also report a missing directory.
            if (diagnostics.Count == 0 && !Directory.Exists(rootPath))
            {
                diagnostics.Add(new DlcCatalogDiagnostic
                {
                    Code = "content-collection-directory-missing",
                    Message = $"DLC content collection '{name}' directory '{relativePath}' was not found."
                });
            }

            // A mount is available only when the DLC itself is enabled and the mount has no
            // diagnostics. Mounts of failed DLCs are listed but stay unavailable.
            mounts.Add(new DlcContentMount
            {
                Name = string.IsNullOrWhiteSpace(name) ? "<missing>" : name,
                RelativePath = relativePath,
                RootPath = rootPath,
                SchemaVersion = schemaVersion,
                IsAvailable = isEnabled && diagnostics.Count == 0,
                Diagnostics = diagnostics
            });
        }

        return mounts;
    }

    /// <summary>
    /// Wraps a failure reason as a single "dlc-load-failure" diagnostic. A blank reason gives an
    /// empty list.
    /// </summary>
    private static IReadOnlyList<DlcCatalogDiagnostic> BuildDiagnostics(string? failureReason)
    {
        if (string.IsNullOrWhiteSpace(failureReason))
        {
            return [];
        }

        return
        [
            new DlcCatalogDiagnostic()
            {
                Code = "dlc-load-failure",
                Message = failureReason
            }
        ];
    }

    /// <summary>
    /// Precedence goes enabled first, then manifest-disabled, then lifecycle. For example, an
    /// incompatible DLC whose manifest sets enabledByDefault to false reports "disabled-manifest",
    /// not "failed".
    /// </summary>
    private static string ResolveHostEnablementState(
        DlcLifecycleState lifecycleState,
        bool isEnabled,
        bool enabledByDefault)
    {
        if (isEnabled)
        {
            return "enabled";
        }

        if (!enabledByDefault || lifecycleState == DlcLifecycleState.Disabled)
        {
            return "disabled-manifest";
        }

        return lifecycleState switch
        {
            DlcLifecycleState.Rejected => "rejected",
            DlcLifecycleState.Failed => "failed",
            _ => "disabled"
        };
    }

    /// <summary>
    /// Returns null without a manifest. A blank dlcId falls back to the candidate name and a blank
    /// version to "1.0.0". DisplayName falls through only when it is null, so an empty display name
    /// is kept as is.
    /// </summary>
    private static DlcDescriptor? CreateDescriptorFromManifest(DlcManifest? manifest, string fallbackName)
    {
        if (manifest is null)
        {
            return null;
        }

        return new DlcDescriptor
        {
            DlcId = string.IsNullOrWhiteSpace(manifest.DlcId) ? fallbackName : manifest.DlcId,
            DisplayName = manifest.DisplayName ?? manifest.DlcId ?? fallbackName,
            Version = string.IsNullOrWhiteSpace(manifest.Version) ? "1.0.0" : manifest.Version,
            Description = manifest.Description
        };
    }

    /// <summary>
    /// For each field, the instance's value wins unless it is blank. Version falls back to the
    /// manifest only when the manifest version is non-null, and to "1.0.0" otherwise.
    /// </summary>
    private static DlcDescriptor MergeDescriptor(DlcManifest? manifest, DlcDescriptor descriptor, string fallbackName)
    {
        return new DlcDescriptor
        {
            DlcId = string.IsNullOrWhiteSpace(descriptor.DlcId) ? manifest?.DlcId ?? fallbackName : descriptor.DlcId,
            DisplayName = string.IsNullOrWhiteSpace(descriptor.DisplayName) ? manifest?.DisplayName ?? manifest?.DlcId ?? fallbackName : descriptor.DisplayName,
            Version = string.IsNullOrWhiteSpace(descriptor.Version) ? manifest?.Version ?? "1.0.0" : descriptor.Version,
            Description = descriptor.Description ?? manifest?.Description
        };
    }

    /// <summary>
    /// Manifest and descriptor ids must match exactly, so "Abc" and "abc" fail. Version is compared
    /// only when the manifest declares one. A blank instance id was already filled from the
    /// manifest by MergeDescriptor, so it passes.
    /// </summary>
    private static bool ValidateManifestDescriptorConsistency(
        DlcManifest? manifest,
        DlcDescriptor descriptor,
        out string? failureReason)
    {
        failureReason = null;

        if (manifest is null)
        {
            return true;
        }

        if (!string.Equals(manifest.DlcId, descriptor.DlcId, StringComparison.Ordinal))
        {
            failureReason = $"Manifest dlcId '{manifest.DlcId}' does not match descriptor dlcId '{descriptor.DlcId}'.";
            return false;
        }

        if (!string.IsNullOrWhiteSpace(manifest.Version)
            && !string.Equals(manifest.Version, descriptor.Version, StringComparison.Ordinal))
        {
            failureReason = $"Manifest version '{manifest.Version}' does not match descriptor version '{descriptor.Version}'.";
            return false;
        }

        return true;
    }

    /// <summary>
    /// Returns a success flag with the parsed manifest, or a reason string. File and JSON errors
    /// are caught and reported rather than thrown.
    /// </summary>
    private async Task<(bool success, DlcManifest? manifest, string? failureReason)> TryReadManifestAsync(
        string manifestPath,
        CancellationToken cancellationToken)
    {
        try
        {
            await using var stream = File.OpenRead(manifestPath);
            var manifest = await JsonSerializer.DeserializeAsync<DlcManifest>(
                stream,
                new JsonSerializerOptions
                {
                    PropertyNameCaseInsensitive = true
                },
                cancellationToken);

            if (manifest is null)
            {
                return (false, null, $"Manifest '{manifestPath}' is empty or invalid JSON.");
            }

            return (true, manifest, null);
        }
        catch (Exception ex)
        {
            return (false, null, $"Failed to read manifest '{manifestPath}': {ex.Message}");
        }
    }

    /// <summary>
    /// Checks the packaged files against their list. The entry assembly must be listed, then each
    /// listed file must resolve inside the candidate, exist, and match any declared size and
    /// checksum. The first problem found is returned, and every exception, including a path escape,
    /// becomes a failure reason.
    /// </summary>
    [System.Reflection.Obfuscation(Feature = "ultra", Exclude = false)]
    private async Task<(bool success, string? failureReason)> VerifyFilesManifestAsync(
        DlcCandidate candidate,
        DlcManifest manifest,
        string entryAssemblyPath,
        CancellationToken cancellationToken)
    {
        try
        {
            await using var stream = File.OpenRead(candidate.FilesManifestPath!);
            var filesManifest = await JsonSerializer.DeserializeAsync<DlcFilesManifest>(
                stream,
                new JsonSerializerOptions
                {
                    PropertyNameCaseInsensitive = true
                },
                cancellationToken);

            if (filesManifest is null)
            {
                return (false, $"Files manifest '{candidate.FilesManifestPath}' is empty or invalid JSON.");
            }

            // For example, with directory /dlc/x and entry /dlc/x/bin/Foo.dll, the relative path
            // is "bin/Foo.dll". A listed "\\bin\\foo.dll" normalizes to "bin/foo.dll" and matches,
            // because the comparison ignores case.
            var normalizedEntryPath = NormalizeRelativePath(Path.GetRelativePath(candidate.DirectoryPath, entryAssemblyPath));
            if (!filesManifest.Files.Any(file => string.Equals(NormalizeRelativePath(file.Path), normalizedEntryPath, StringComparison.OrdinalIgnoreCase)))
            {
                return (false, $"Files manifest '{candidate.FilesManifestPath}' does not include entry assembly '{manifest.EntryAssembly}'.");
            }

            foreach (var file in filesManifest.Files)
            {
                var resolvedPath = ResolveCandidatePath(candidate.DirectoryPath, file.Path);
                if (!File.Exists(resolvedPath))
                {
                    return (false, $"Files manifest entry '{file.Path}' is missing from '{candidate.DirectoryPath}'.");
                }

                // Size and checksum are each checked only when declared, so a listed file with
                // neither is checked just for existence.
                if (file.Size.HasValue)
                {
                    var actualSize = new FileInfo(resolvedPath).Length;
                    if (actualSize != file.Size.Value)
                    {
                        return (false, $"Files manifest entry '{file.Path}' size does not match the packaged file.");
                    }
                }

                if (!string.IsNullOrWhiteSpace(file.Checksum))
                {
                    var actualChecksum = await ComputeSha256Async(resolvedPath, cancellationToken);
                    var expectedChecksum = NormalizeChecksum(file.Checksum!);
                    if (!string.Equals(actualChecksum, expectedChecksum, StringComparison.OrdinalIgnoreCase))
                    {
                        return (false, $"Files manifest entry '{file.Path}' checksum does not match the packaged file.");
                    }
                }
            }

            return (true, null);
        }
        catch (Exception ex)
        {
            return (false, $"Failed to verify files manifest '{candidate.FilesManifestPath}': {ex.Message}");
        }
    }

    /// <summary>
    /// Returns the digest as 64 lowercase hex characters, the form compared against the normalized
    /// expected checksum.
    /// </summary>
    private static async Task<string> ComputeSha256Async(string filePath, CancellationToken cancellationToken)
    {
        await using var stream = File.OpenRead(filePath);
        using var sha256 = SHA256.Create();
        var hash = await sha256.ComputeHashAsync(stream, cancellationToken);
        return Convert.ToHexString(hash).ToLowerInvariant();
    }

    /// <summary>
    /// Removes an optional "sha256:" prefix in any case. For example, "SHA256:AB12..." becomes
    /// "AB12...", which still matches because the comparison ignores case.
    /// </summary>
    private static string NormalizeChecksum(string checksum)
    {
        return checksum.StartsWith("sha256:", StringComparison.OrdinalIgnoreCase)
            ? checksum["sha256:".Length..]
            : checksum;
    }

    /// <summary>
    /// Resolves a relative path against the root and rejects any result outside it. For example,
    /// root /dlc/x with "../y/a.dll" resolves to /dlc/y/a.dll and throws. A trailing separator is
    /// added so that /dlc/xy is not treated as inside /dlc/x, and the root itself (for example ".")
    /// is allowed.
    /// </summary>
    private static string ResolveCandidatePath(string rootDirectory, string relativePath)
    {
        var combined = Path.GetFullPath(relativePath, rootDirectory);
        var normalizedRoot = Path.GetFullPath(rootDirectory);
        var rootWithSeparator = Path.EndsInDirectorySeparator(normalizedRoot)
            ? normalizedRoot
            : normalizedRoot + Path.DirectorySeparatorChar;

        // Case is ignored only on Windows, matching the file system's usual behaviour on each
        // platform.
        var comparison = OperatingSystem.IsWindows()
            ? StringComparison.OrdinalIgnoreCase
            : StringComparison.Ordinal;

        if (!string.Equals(combined, normalizedRoot, comparison) && !combined.StartsWith(rootWithSeparator, comparison))
        {
            throw new InvalidOperationException($"Resolved DLC path '{relativePath}' escapes the candidate root '{rootDirectory}'.");
        }

        return combined;
    }

    private static string NormalizeRelativePath(string path)
    {
        // Uses forward slashes and no leading slash, so "\\bin\\a.dll" and "bin/a.dll" compare
        // equal.
        return path.Replace('\\', '/').TrimStart('/');
    }

    /// <summary>
    /// Missing or unloadable files, type load failures, and constructor failures caused by missing
    /// files map to DependencyResolutionFailed. A TargetInvocationException is how
    /// Activator.CreateInstance reports a constructor that threw. Bad images and everything else
    /// map to Failed.
    /// </summary>
    private static DlcLoadStatus DetermineFailureStatus(Exception exception)
    {
        return exception switch
        {
            FileNotFoundException => DlcLoadStatus.DependencyResolutionFailed,
            FileLoadException => DlcLoadStatus.DependencyResolutionFailed,
            BadImageFormatException => DlcLoadStatus.Failed,
            ReflectionTypeLoadException => DlcLoadStatus.DependencyResolutionFailed,
            TargetInvocationException { InnerException: FileNotFoundException or FileLoadException } => DlcLoadStatus.DependencyResolutionFailed,
            _ => DlcLoadStatus.Failed
        };
    }
}

/*
 * Keeps Git settings in a YAML file inside a folder supplied by the vault service, and guards file
 * access with a single-permit semaphore. Every read is normalized: missing sections get defaults,
 * unusable profiles are dropped and a bad limit is reset, with the collected errors thrown away.
 * Saves run the same normalization on the sections present in the request and throw if any error
 * is collected. On load, when the profile list is empty and no seeding flag is stored, one profile
 * is seeded from the detected default Git identity. Writes go to a temporary file that is then
 * moved over the real one.
 */
using System.Text;
using Microsoft.Extensions.Logging;
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.DomainServices;
using Volo.Abp.DependencyInjection;
using YamlDotNet.Core;
using YamlDotNet.Serialization;
using YamlDotNet.Serialization.NamingConventions;

namespace CalsaBex.Application.Services;

public sealed class GitConfigStore : IGitConfigStore, ISingletonDependency
{
    public const string FileName = "git-config.yaml";
    public const string CurrentSchemaVersion = "1.0";
    /// <summary>
    /// Fallback used whenever a stored or requested limit is below 1.
    /// </summary>
    public const int DefaultMaxMonitoredRepositories = 15;

    private const string DefaultBehavior = "openPanel";
    private const string ImmediateBehavior = "immediate";
    private static readonly UTF8Encoding Utf8NoBom = new(false);

    /// <summary>
    /// Unknown keys in the file are ignored rather than failing the read, and camelCase keys map
    /// onto the PascalCase properties.
    /// </summary>
    private static readonly IDeserializer YamlDeserializer = new DeserializerBuilder()
        .WithNamingConvention(CamelCaseNamingConvention.Instance)
        .IgnoreUnmatchedProperties()
        .Build();

    /// <summary>
    /// Null values are omitted from the written YAML, which is how a false seeding flag stays out
    /// of the file.
    /// </summary>
    private static readonly ISerializer YamlSerializer = new SerializerBuilder()
        .WithNamingConvention(CamelCaseNamingConvention.Instance)
        .ConfigureDefaultValuesHandling(DefaultValuesHandling.OmitNull)
        .Build();

    private readonly ISystemManagedVaultService _systemManagedVaultService;
    private readonly IGitDefaultIdentityDetector _gitDefaultIdentityDetector;
    private readonly ILogger<GitConfigStore> _logger;
    /// <summary>
    /// The class is registered as a singleton through ISingletonDependency, so this gate is shared
    /// by every caller in the process and serializes their reads and writes of the file.
    /// </summary>
    private readonly SemaphoreSlim _gate = new(1, 1);

    public GitConfigStore(
        ISystemManagedVaultService systemManagedVaultService,
        IGitDefaultIdentityDetector gitDefaultIdentityDetector,
        ILogger<GitConfigStore> logger)
    {
        _systemManagedVaultService = systemManagedVaultService;
        _gitDefaultIdentityDetector = gitDefaultIdentityDetector;
        _logger = logger;
    }

    /// <summary>
    /// Lock-free detection between two locked sections: the first section reads the file, the
    /// identity is detected without holding the gate, and the second section re-checks and writes
    /// the seeded profile.
    /// </summary>
    public async Task<GitConfigDocumentDto> LoadAsync(CancellationToken cancellationToken = default)
    {
        await _gate.WaitAsync(cancellationToken);
        string filePath;
        NormalizedStore stored;
        try
        {
            filePath = await GetConfigFilePathAsync(cancellationToken);
            stored = await ReadNormalizedAsync(filePath, cancellationToken);
        }
        finally
        {
            _gate.Release();
        }

        // Nothing to seed when usable profiles exist or seeding was already recorded, so the first
        // read is returned as is.
        if (!IsSeedingPending(stored))
        {
            return stored.Document;
        }

        // Detection runs outside the gate so that a slow detection does not block other loads and
        // saves.
        var identity = await DetectDefaultIdentityAsync(cancellationToken);
        if (identity is null)
        {
            return stored.Document;
        }

        await _gate.WaitAsync(cancellationToken);
        try
        {
            // Re-read under the lock so a concurrent load or save cannot be clobbered.
            var current = await ReadNormalizedAsync(filePath, cancellationToken);
            if (!IsSeedingPending(current))
            {
                return current.Document;
            }

            var seeded = SeedFromIdentity(current, identity);
            // Null means the identity did not produce a valid profile, for example an empty name.
            // The file is left untouched and no flag is written, so detection is tried again on
            // the next load.
            if (seeded is null)
            {
                return current.Document;
            }

            await WriteAsync(filePath, seeded, cancellationToken);
            return seeded.Document;
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <summary>
    /// Each request section that is null keeps its current value. A request with all three sections
    /// null returns the current document without writing anything.
    /// </summary>
    public async Task<GitConfigDocumentDto> SaveAsync(
        GitConfigUpdateRequestDto request,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(request);

        await _gate.WaitAsync(cancellationToken);
        try
        {
            var filePath = await GetConfigFilePathAsync(cancellationToken);
            var current = await ReadNormalizedAsync(filePath, cancellationToken);
            if (request.Monitoring is null && request.Profiles is null && request.AiCommit is null)
            {
                return current.Document;
            }

            // Errors from all three sections go into one list, so a single exception reports every
            // problem at once.
            var errors = new List<GitConfigValidationErrorDto>();
            var next = new GitConfigDocumentDto
            {
                SchemaVersion = CurrentSchemaVersion,
                Monitoring = request.Monitoring is null
                    ? current.Document.Monitoring
                    : NormalizeMonitoring(request.Monitoring, errors),
                Profiles = request.Profiles is null
                    ? current.Document.Profiles
                    : NormalizeProfiles(request.Profiles, errors),
                AiCommit = request.AiCommit is null
                    ? current.Document.AiCommit
                    : NormalizeAiCommit(request.AiCommit, errors)
            };

            // Nothing is written when validation fails, so the file keeps its previous content.
            if (errors.Count > 0)
            {
                throw new GitConfigValidationException(errors);
            }

            // Sending profiles, even an empty list, marks seeding as resolved. For example, a
            // request whose Profiles has no items sets the flag, so IsSeedingPending stays false
            // and a user who cleared the list is not reseeded.
            var seedingResolved = current.ProfilesSeeded || request.Profiles is not null;
            await WriteAsync(filePath, new NormalizedStore(next, seedingResolved), cancellationToken);
            return next;
        }
        finally
        {
            _gate.Release();
        }
    }

    private async Task<string> GetConfigFilePathAsync(CancellationToken cancellationToken)
    {
        var folder = await _systemManagedVaultService.EnsureFrontendConfigDirectoryAsync(cancellationToken);
        return Path.Combine(folder.DirectoryPath, FileName);
    }

    /// <summary>
    /// A missing file yields an all-default document with the seeding flag false. Malformed YAML is
    /// logged and rethrown as GitConfigInvalidConfigurationException instead of being replaced with
    /// defaults.
    /// </summary>
    private async Task<NormalizedStore> ReadNormalizedAsync(string filePath, CancellationToken cancellationToken)
    {
        if (!File.Exists(filePath))
        {
            return NormalizeStored(null);
        }

        var yaml = await File.ReadAllTextAsync(filePath, Encoding.UTF8, cancellationToken);
        StoredGitConfig? stored;
        try
        {
            stored = YamlDeserializer.Deserialize<StoredGitConfig>(yaml);
        }
        catch (YamlException ex)
        {
            _logger.LogWarning(ex, "Rejected malformed Git configuration YAML at '{Path}'.", filePath);
            throw new GitConfigInvalidConfigurationException(ex);
        }

        return NormalizeStored(stored);
    }

    /// <summary>
    /// The temporary file sits next to the target with a unique name and is moved over it in one
    /// step. The finally block removes the temporary file only when the write or move did not
    /// complete; after a successful move it no longer exists.
    /// </summary>
    private static async Task WriteAsync(string filePath, NormalizedStore store, CancellationToken cancellationToken)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(filePath)!);
        var tempPath = $"{filePath}.{Guid.NewGuid():N}.tmp";
        var stored = new StoredGitConfig
        {
            SchemaVersion = CurrentSchemaVersion,
            Monitoring = store.Document.Monitoring,
            Profiles = store.Document.Profiles,
            AiCommit = store.Document.AiCommit,
            ProfilesSeeded = store.ProfilesSeeded ? true : null
        };
        // Trailing whitespace is trimmed so the file always ends with exactly one newline.
        var yaml = YamlSerializer.Serialize(stored).TrimEnd() + Environment.NewLine;

        try
        {
            await File.WriteAllTextAsync(tempPath, yaml, Utf8NoBom, cancellationToken);
            File.Move(tempPath, filePath, overwrite: true);
        }
        finally
        {
            if (File.Exists(tempPath))
            {
                File.Delete(tempPath);
            }
        }
    }

    /// <summary>
    /// Errors are collected only to satisfy the normalizers and are then discarded. A stored
    /// invalid profile or limit is silently dropped or defaulted on read rather than failing it.
    /// Any stored schema version is replaced with CurrentSchemaVersion.
    /// </summary>
    private static NormalizedStore NormalizeStored(StoredGitConfig? stored)
    {
        var errors = new List<GitConfigValidationErrorDto>();
        var document = new GitConfigDocumentDto
        {
            SchemaVersion = CurrentSchemaVersion,
            Monitoring = NormalizeMonitoring(stored?.Monitoring ?? new GitConfigMonitoringDto(), errors),
            Profiles = NormalizeProfiles(stored?.Profiles ?? new GitConfigProfilesDto(), errors),
            AiCommit = NormalizeAiCommit(stored?.AiCommit ?? new GitConfigAiCommitDto(), errors)
        };

        return new NormalizedStore(document, stored?.ProfilesSeeded == true);
    }

    /// <summary>
    /// Pending means there are no usable profiles and no stored flag.
    /// </summary>
    private static bool IsSeedingPending(NormalizedStore stored)
        => stored.Document.Profiles.Items.Count == 0 && !stored.ProfilesSeeded;

    private async Task<GitDefaultIdentity?> DetectDefaultIdentityAsync(CancellationToken cancellationToken)
    {
        GitDefaultIdentity? identity;
        try
        {
            identity = await _gitDefaultIdentityDetector.DetectAsync(cancellationToken);
        }
        catch (Exception ex) when (!cancellationToken.IsCancellationRequested)
        {
            // Detection is best-effort: a broken git install must not fail the read path.
            _logger.LogWarning(ex, "Default Git identity detection failed; the profile list stays empty.");
            return null;
        }

        if (identity is null)
        {
            _logger.LogInformation("No default Git identity was detected; the profile list stays empty.");
        }

        return identity;
    }

    /// <summary>
    /// Builds a one-profile list with a fresh id and runs it through the normal profile validation,
    /// discarding its errors. Monitoring and AI commit settings are carried over from the current
    /// document.
    /// </summary>
    private static NormalizedStore? SeedFromIdentity(NormalizedStore current, GitDefaultIdentity identity)
    {
        var seedRequest = new GitConfigProfilesDto
        {
            Items = new List<GitConfigProfileDto>
            {
                new()
                {
                    Id = Guid.NewGuid().ToString("N"),
                    Name = identity.Name ?? string.Empty,
                    Email = identity.Email ?? string.Empty
                }
            }
        };

        var normalized = NormalizeProfiles(seedRequest, new List<GitConfigValidationErrorDto>());
        if (normalized.Items.Count == 0)
        {
            return null;
        }

        var document = new GitConfigDocumentDto
        {
            SchemaVersion = CurrentSchemaVersion,
            Monitoring = current.Document.Monitoring,
            Profiles = normalized,
            AiCommit = current.Document.AiCommit
        };

        return new NormalizedStore(document, ProfilesSeeded: true);
    }

    /// <summary>
    /// Example: a max of 0 records an error and becomes 15. On read the error is dropped, so a
    /// stored 0 reads back as 15; on save it raises the validation exception.
    /// </summary>
    private static GitConfigMonitoringDto NormalizeMonitoring(
        GitConfigMonitoringDto source,
        List<GitConfigValidationErrorDto> errors)
    {
        var max = source.MaxMonitoredRepositories;
        if (max < 1)
        {
            AddError(errors, "monitoring.maxMonitoredRepositories", "Value must be a positive integer.");
            max = DefaultMaxMonitoredRepositories;
        }

        return new GitConfigMonitoringDto
        {
            AutoRefreshEnabled = source.AutoRefreshEnabled,
            MaxMonitoredRepositories = max
        };
    }

    /// <summary>
    /// Each item is trimmed and checked. A failing item gets errors under an indexed path and is
    /// skipped. A null item is treated as all-empty fields. Ids compare ordinally and
    /// case-sensitively, and the first occurrence wins: ids "a" and " a " make item 1 a duplicate
    /// at profiles.items[1].id, while "A" and "a" are distinct.
    /// </summary>
    private static GitConfigProfilesDto NormalizeProfiles(
        GitConfigProfilesDto source,
        List<GitConfigValidationErrorDto> errors)
    {
        var profiles = new List<GitConfigProfileDto>();
        var ids = new HashSet<string>(StringComparer.Ordinal);
        var items = source.Items ?? new List<GitConfigProfileDto>();

        for (var index = 0; index < items.Count; index++)
        {
            var profile = items[index];
            var prefix = $"profiles.items[{index}]";
            var id = profile?.Id?.Trim() ?? string.Empty;
            var name = profile?.Name?.Trim() ?? string.Empty;
            var email = profile?.Email?.Trim() ?? string.Empty;
            var isUsable = true;

            if (id.Length == 0)
            {
                AddError(errors, $"{prefix}.id", "Profile id is required.");
                isUsable = false;
            }
            else if (!ids.Add(id))
            {
                AddError(errors, $"{prefix}.id", $"Duplicate profile id '{id}'.");
                isUsable = false;
            }

            if (name.Length == 0)
            {
                AddError(errors, $"{prefix}.name", "Profile name is required.");
                isUsable = false;
            }

            if (!IsWellFormedEmail(email))
            {
                AddError(errors, $"{prefix}.email", "A valid email address is required.");
                isUsable = false;
            }

            if (isUsable)
            {
                profiles.Add(new GitConfigProfileDto { Id = id, Name = name, Email = email });
            }
        }

        // The selection survives only if it names a kept profile. Example: if "b" is selected but
        // profile b was dropped for a bad email, LastSelectedId becomes null.
        var selectedId = NormalizeOptionalString(source.LastSelectedId);
        var hasMatchingSelection = selectedId is not null &&
            profiles.Any(profile => string.Equals(profile.Id, selectedId, StringComparison.Ordinal));

        return new GitConfigProfilesDto
        {
            Items = profiles,
            LastSelectedId = hasMatchingSelection ? selectedId : null
        };
    }

    /// <summary>
    /// The boolean flags are copied unchanged; only the behavior and the co-author are normalized.
    /// </summary>
    private static GitConfigAiCommitDto NormalizeAiCommit(
        GitConfigAiCommitDto source,
        List<GitConfigValidationErrorDto> errors)
    {
        return new GitConfigAiCommitDto
        {
            DefaultBehavior = NormalizeBehavior(source.DefaultBehavior),
            DefaultPush = source.DefaultPush,
            DefaultPullRebaseBeforePush = source.DefaultPullRebaseBeforePush,
            DefaultSignedOffBy = source.DefaultSignedOffBy,
            DefaultCoAuthoredBy = NormalizeCoAuthoredBy(source.DefaultCoAuthoredBy, errors)
        };
    }

    /// <summary>
    /// Only "immediate", trimmed and matched ignoring case, is kept; for example " IMMEDIATE "
    /// becomes "immediate". Anything else, including null, becomes "openPanel".
    /// </summary>
    private static string NormalizeBehavior(string? value)
        => string.Equals(value?.Trim(), ImmediateBehavior, StringComparison.OrdinalIgnoreCase)
            ? ImmediateBehavior
            : DefaultBehavior;

    /// <summary>
    /// The error count is snapshotted so that only errors added here trigger the fallback. A custom
    /// co-author with a missing name or invalid email falls back to mode "default" with no name or
    /// email. Other modes keep the trimmed name and email without checks.
    /// </summary>
    private static GitConfigCoAuthoredByDto NormalizeCoAuthoredBy(
        GitConfigCoAuthoredByDto? source,
        List<GitConfigValidationErrorDto> errors)
    {
        var coAuthoredBy = source ?? new GitConfigCoAuthoredByDto();
        var mode = CoAuthorInjector.NormalizeMode(coAuthoredBy.Mode);
        var name = coAuthoredBy.Name?.Trim() ?? string.Empty;
        var email = coAuthoredBy.Email?.Trim() ?? string.Empty;

        if (mode == "custom")
        {
            var errorCount = errors.Count;
            if (name.Length == 0)
            {
                AddError(errors, "aiCommit.defaultCoAuthoredBy.name", "Name is required for a custom co-author.");
            }

            if (!IsWellFormedEmail(email))
            {
                AddError(errors, "aiCommit.defaultCoAuthoredBy.email", "A valid email address is required for a custom co-author.");
            }

            if (errors.Count > errorCount)
            {
                return new GitConfigCoAuthoredByDto { Mode = "default" };
            }
        }

        return new GitConfigCoAuthoredByDto
        {
            Mode = mode,
            Name = name,
            Email = email
        };
    }

    /// <summary>
    /// Only the boolean result is used; the created signature is discarded, and a fixed name and
    /// label are passed so that only the email decides the outcome.
    /// </summary>
    private static bool IsWellFormedEmail(string email)
        => CoAuthorSignatureConfig.TryCreate("name", email, "validation", out _);

    /// <summary>
    /// Whitespace-only and empty input both become null.
    /// </summary>
    private static string? NormalizeOptionalString(string? value)
    {
        var normalized = value?.Trim();
        return string.IsNullOrEmpty(normalized) ? null : normalized;
    }

    private static void AddError(List<GitConfigValidationErrorDto> errors, string field, string message)
        => errors.Add(new GitConfigValidationErrorDto { Field = field, Message = message });

    /// <summary>
    /// Shape of the YAML file. Every section is nullable so that missing keys fall back to defaults
    /// in NormalizeStored.
    /// </summary>
    private sealed class StoredGitConfig
    {
        public string? SchemaVersion { get; set; }

        public GitConfigMonitoringDto? Monitoring { get; set; }

        public GitConfigProfilesDto? Profiles { get; set; }

        public GitConfigAiCommitDto? AiCommit { get; set; }

        public bool? ProfilesSeeded { get; set; }
    }

    /// <summary>
    /// Pairs the document with the seeding flag, which is persisted but never returned to callers.
    /// </summary>
    private sealed record NormalizedStore(GitConfigDocumentDto Document, bool ProfilesSeeded);
}

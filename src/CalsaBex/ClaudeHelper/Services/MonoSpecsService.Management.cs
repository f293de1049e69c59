/*
 * Loads a project's MonoSpecs configuration and turns it into repository listings and an editable
 * management document. It also checks edited documents, writes them back as YAML, creates a
 * starter configuration, and keeps .gitignore and the openspec folders in place. Public methods
 * that read or write the config first take one of the shared gates, chosen by hashing the cache
 * key. They then call the *Core helpers, which assume the gate is already held. SemaphoreSlim is
 * not reentrant, so a Core helper that called a public gated method for the same project would
 * deadlock. Parsed configs are cached for five minutes, and writes remove the cache entry.
 */
using System.Linq;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Application.MonoSpecs;
using CalsaBex.Models;
using CalsaBex.Models.MonoSpecs;
using YamlDotNet.Core;
using YamlDotNet.Serialization;
using YamlDotNet.Serialization.NamingConventions;
using YamlDotNet.Serialization.TypeInspectors;

namespace CalsaBex.ClaudeHelper.Services;

public partial class MonoSpecsService : IMonoSpecsService
{
    /// <summary>
    /// Absolute expiry: an entry is dropped five minutes after it is stored, however often it is
    /// read.
    /// </summary>
    private static readonly TimeSpan ConfigCacheLifetime = TimeSpan.FromMinutes(5);
    /// <summary>
    /// The pool is static, so it is shared by every service instance. Each gate admits one holder
    /// at a time. Different projects whose keys hash to the same slot wait on each other, which
    /// costs throughput but not correctness.
    /// </summary>
    private static readonly SemaphoreSlim[] ConfigCacheGates = Enumerable.Range(0, 64)
        .Select(_ => new SemaphoreSlim(1, 1))
        .ToArray();

    /// <summary>
    /// Throws MONOSPECS_NOT_FOUND for non-MonoSpecs projects and the legacy-config exception when
    /// old fields are present. GetConfigAsync holds the gate only while it reads the config, so the
    /// repository scan runs outside the gate. The main repository comes first only if the scanner's
    /// GetRepositoryInfoAsync finds one.
    /// </summary>
    public async Task<List<RepositoryInfoDto>> GetSubRepositoriesAsync(string projectPath)
    {
        var config = await GetConfigAsync(projectPath);
        EnsureMonoSpecsProject(config, projectPath);
        await EnsureNoLegacyWorkspaceFieldsAsync(projectPath);

        var repositoryConfigs = await LoadRepositoryConfigsAsync(projectPath, config);
        return await BuildRepositoryInfosAsync(projectPath, repositoryConfigs, includeMainRepository: true);
    }

    /// <summary>
    /// Unlike GetSubRepositoriesAsync, this always puts a main-repository entry at index 0. It uses
    /// ValidateRepositoryInfoAsync on the project root and falls back to a placeholder marked as
    /// not a valid git repo.
    /// </summary>
    public async Task<List<RepositoryInfoDto>> GetSubRepositoryTopologyAsync(string projectPath)
    {
        var config = await GetConfigAsync(projectPath);
        EnsureMonoSpecsProject(config, projectPath);
        await EnsureNoLegacyWorkspaceFieldsAsync(projectPath);

        var repositoryConfigs = await LoadRepositoryConfigsAsync(projectPath, config);
        var repositories = await BuildRepositoryInfosAsync(projectPath, repositoryConfigs, includeMainRepository: false);
        var mainRepository = await _repositoryScanner.ValidateRepositoryInfoAsync(projectPath)
            ?? new RepositoryInfoDto
            {
                Name = "main-repo",
                DisplayName = "Main Repository",
                Path = ".",
                RelativePath = ".",
                Type = "main",
                IsValidGitRepo = false
            };
        // The main repository's paths are forced to "." even when the scanner returned a full
        // path, so it is addressed the same way as the project-relative sub-repository paths.
        mainRepository.Path = ".";
        mainRepository.RelativePath = ".";
        mainRepository.Icon = RepositoryIconResolver.Resolve(mainRepository.Icon);

        repositories.Insert(0, mainRepository);
        return repositories;
    }

    /// <summary>
    /// A non-MonoSpecs project gives an empty list with 0/0 counts instead of an exception.
    /// EnabledCount counts every entry whose IsValidGitRepo is true, including the main repository
    /// when it is present.
    /// </summary>
    public async Task<MonoSpecsDataDto> GetMonoSpecsDataAsync(string projectPath)
    {
        var config = await GetConfigAsync(projectPath);
        var repositories = new List<RepositoryInfoDto>();

        // This guard is needed because GetSubRepositoriesAsync throws for projects that are not
        // MonoSpecs.
        if (config.IsMonoSpecs)
        {
            repositories = await GetSubRepositoriesAsync(projectPath);
        }

        var metadata = new MonoSpecsMetadataDto
        {
            TotalRepositories = repositories.Count,
            EnabledCount = repositories.Count(r => r.IsValidGitRepo)
        };

        return new MonoSpecsDataDto
        {
            Config = config,
            Repositories = repositories,
            Metadata = metadata
        };
    }

    /// <summary>
    /// The gate stays held across both the config read and the document build. Saves and
    /// initialisation take the same gate, so they cannot rewrite the file between the two steps.
    /// </summary>
    public async Task<MonoSpecsManagementDto> GetManagementDocumentAsync(string projectPath)
    {
        var gate = GetConfigCacheGate(GetConfigCacheKey(projectPath));
        await gate.WaitAsync();
        try
        {
            var config = await GetConfigCoreAsync(projectPath);
            return await GetManagementDocumentCoreAsync(projectPath, config);
        }
        finally
        {
            gate.Release();
        }
    }

    /// <summary>
    /// Clears the cache entry and parses the file directly, bypassing the cache. The fresh config
    /// is republished only after the whole document builds. Failures are mapped to one configFile
    /// field error: parse or YAML problems become MONOSPECS_INVALID_CONFIGURATION, and a missing or
    /// non-MonoSpecs config becomes MONOSPECS_NOT_FOUND. Every failure path clears the cache entry
    /// again, so the next read reparses the file.
    /// </summary>
    public async Task<MonoSpecsManagementDto> ReloadManagementDocumentAsync(string projectPath)
    {
        var cacheKey = GetConfigCacheKey(projectPath);
        var gate = GetConfigCacheGate(cacheKey);
        await gate.WaitAsync();
        try
        {
            // Removing the entry first means a failed reload cannot leave a stale config behind
            // for later readers.
            _cache.Remove(cacheKey);

            var config = await LoadConfigUncachedAsync(projectPath);

            // A config that loads but is not flagged as MonoSpecs gets the same not-found code and
            // message as a missing file.
            if (!config.IsMonoSpecs)
            {
                throw CreateReloadValidationException(
                    "MonoSpecs configuration was not found. Initialize MonoSpecs before reloading.",
                    "MONOSPECS_NOT_FOUND");
            }

            var document = await BuildManagementDocumentAsync(projectPath, config);

            // Publishing happens last, so a failure in the legacy check, the repository scan or
            // the YAML read leaves no cache entry.
            PublishConfigCache(cacheKey, config);

            return document;
        }
        catch (MonoSpecsConfigInvalidException)
        {
            _cache.Remove(cacheKey);
            throw CreateReloadValidationException(
                "MonoSpecs configuration is invalid. Fix .tallatia/monospecs.yaml and retry the reload.",
                "MONOSPECS_INVALID_CONFIGURATION");
        }
        catch (MonoSpecsConfigNotFoundException)
        {
            _cache.Remove(cacheKey);
            throw CreateReloadValidationException(
                "MonoSpecs configuration was not found. Initialize MonoSpecs before reloading.",
                "MONOSPECS_NOT_FOUND");
        }
        catch (MonoSpecsManagementValidationException)
        {
            _cache.Remove(cacheKey);
            throw;
        }
        catch (YamlException)
        {
            _cache.Remove(cacheKey);
            throw CreateReloadValidationException(
                "MonoSpecs configuration is invalid. Fix .tallatia/monospecs.yaml and retry the reload.",
                "MONOSPECS_INVALID_CONFIGURATION");
        }
        catch
        {
            _cache.Remove(cacheKey);
            throw;
        }
        finally
        {
            gate.Release();
        }
    }

    /// <summary>
    /// Called only with the gate held. The public methods and initialisation go through here rather
    /// than through each other to avoid re-entering the gate.
    /// </summary>
    private async Task<MonoSpecsManagementDto> GetManagementDocumentCoreAsync(string projectPath, MonoSpecsConfigDto config)
    {
        return await BuildManagementDocumentAsync(projectPath, config);
    }

    /// <summary>
    /// Repositories keep the order they have in the config. Each one is paired with its scanned
    /// info by path, ignoring case. YamlPreview is read from disk separately from the possibly
    /// cached config, so the two can differ if the file was edited outside this service within the
    /// cache lifetime. A blank version shows as "1.0", and RepoDirectory prefers the raw value as
    /// written.
    /// </summary>
    private async Task<MonoSpecsManagementDto> BuildManagementDocumentAsync(string projectPath, MonoSpecsConfigDto config)
    {
        EnsureMonoSpecsProject(config, projectPath);
        await EnsureNoLegacyWorkspaceFieldsAsync(projectPath);

        var repositoryConfigs = await LoadRepositoryConfigsAsync(projectPath, config);
        var repositoryInfos = await BuildRepositoryInfosAsync(projectPath, repositoryConfigs, includeMainRepository: false);
        var yaml = await ReadYamlAsync(projectPath);

        return new MonoSpecsManagementDto
        {
            Version = string.IsNullOrWhiteSpace(config.Version) ? DefaultMonoSpecsVersion : config.Version,
            RepoDirectory = string.IsNullOrWhiteSpace(config.RepoDirectoryRaw) ? config.RepoDirectory : config.RepoDirectoryRaw,
            ConfigPath = config.ConfigPath,
            CommitWhenArchive = config.CommitWhenArchive,
            YamlPreview = yaml,
            Repositories = repositoryConfigs.Select(repositoryConfig =>
            {
                // BuildRepositoryInfosAsync sets RelativePath to the configured path, so entries
                // normally find their own info. When two paths differ only in case, both map to
                // the first one scanned.
                var repository = repositoryInfos.FirstOrDefault(item =>
                    string.Equals(item.RelativePath, repositoryConfig.Path, StringComparison.OrdinalIgnoreCase))
                    ?? CreateRepositoryInfoFallback(repositoryConfig);

                return MapManagementRepository(repository, repositoryConfig);
            }).ToList(),
            Metadata = config.Metadata.Select(MapManagementMetadata).ToList()
        };
    }

    /// <summary>
    /// Safe to call again. If a valid config already exists, it is returned unchanged after the
    /// openspec folders and the .gitignore entry are ensured. Otherwise a default config is written
    /// and then read back.
    /// </summary>
    public async Task<MonoSpecsManagementDto> InitializeManagementDocumentAsync(string projectPath)
    {
        var gate = GetConfigCacheGate(GetConfigCacheKey(projectPath));
        await gate.WaitAsync();
        try
        {
            return await InitializeManagementDocumentCoreAsync(projectPath);
        }
        finally
        {
            gate.Release();
        }
    }

    private async Task<MonoSpecsManagementDto> InitializeManagementDocumentCoreAsync(string projectPath)
    {
        var configPath = ResolveConfigPath(projectPath);
        // An existing file is never overwritten. An invalid file becomes
        // MONOSPECS_INVALID_CONFIGURATION, asking the user to fix or remove it. Validation errors
        // such as legacy fields pass through untouched.
        if (File.Exists(configPath))
        {
            try
            {
                var existingConfig = await GetConfigCoreAsync(projectPath);
                var existingDocument = await GetManagementDocumentCoreAsync(projectPath, existingConfig);
                EnsureOpenSpecDirectories(projectPath);
                await EnsureGitIgnoreAsync(projectPath, existingDocument.RepoDirectory);
                return existingDocument;
            }
            catch (MonoSpecsManagementValidationException)
            {
                throw;
            }
            catch (MonoSpecsConfigInvalidException exception)
            {
                throw CreateInvalidConfigurationException(projectPath, exception);
            }
        }

        // Creates the default "repos" folder under the project root. The config file's parent
        // folder comes next so the write below can succeed.
        Directory.CreateDirectory(Path.Combine(projectPath, DefaultRepoDirectory));
        Directory.CreateDirectory(Path.GetDirectoryName(configPath)!);
        EnsureOpenSpecDirectories(projectPath);

        var config = new MonoSpecsConfig
        {
            Version = DefaultMonoSpecsVersion,
            RepoDir = DefaultRepoDirectory,
            CommitWhenArchive = false,
            Repositories = new List<MonoSpecsRepositoryConfig>()
        };

        // Trailing whitespace is trimmed and one platform newline is added, so the file always
        // ends with exactly one line break.
        var yaml = _serializer.Serialize(config).TrimEnd() + Environment.NewLine;
        await File.WriteAllTextAsync(configPath, yaml);
        // GetConfigCoreAsync caches whatever it loads, including a non-MonoSpecs result from
        // before the file existed. Clearing the entry makes the read below parse the new file.
        InvalidateConfigCache(projectPath);

        await EnsureGitIgnoreAsync(projectPath, DefaultRepoDirectory);

        // The written file goes back through the parser, so the returned document shows what was
        // actually stored, not the in-memory object.
        var reloadedConfig = await GetConfigCoreAsync(projectPath);
        return await GetManagementDocumentCoreAsync(projectPath, reloadedConfig);
    }

    /// <summary>
    /// Does not write anything. The gate is taken because validation reads and may populate the
    /// cached config.
    /// </summary>
    public async Task ValidateManagementDocumentAsync(string projectPath, UpdateMonoSpecsManagementRequestDto request)
    {
        var gate = GetConfigCacheGate(GetConfigCacheKey(projectPath));
        await gate.WaitAsync();
        try
        {
            await ValidateManagementDocumentCoreAsync(projectPath, request);
        }
        finally
        {
            gate.Release();
        }
    }

    /// <summary>
    /// The project must be MonoSpecs and free of legacy fields before any field checks run. All
    /// four checks then collect their errors, so the caller gets every problem at once. The
    /// exception code is the first error's code, in this order: top-level fields, repositories,
    /// metadata, repository metadata. Example: a blank version plus a duplicate path gives code
    /// MONOSPECS_REQUIRED_FIELD with two errors.
    /// </summary>
    private async Task ValidateManagementDocumentCoreAsync(string projectPath, UpdateMonoSpecsManagementRequestDto request)
    {
        ArgumentNullException.ThrowIfNull(request);

        var config = await GetConfigCoreAsync(projectPath);
        EnsureMonoSpecsProject(config, projectPath);
        await EnsureNoLegacyWorkspaceFieldsAsync(projectPath);

        var errors = ValidateTopLevelFields(request);
        errors.AddRange(ValidateRepositoryEntries(request.Repositories));
        errors.AddRange(ValidateMetadataEntries(request.Metadata, fieldPrefix: "metadata"));
        errors.AddRange(ValidateRepositoryMetadataEntries(request.Repositories));
        if (errors.Count > 0)
        {
            throw new MonoSpecsManagementValidationException(
                "MonoSpecs management document validation failed.",
                errors[0].Code,
                errors);
        }
    }

    /// <summary>
    /// The config is rebuilt entirely from the request, so anything the request leaves out is
    /// dropped from the file. The one exception is each repository's UI settings, which are carried
    /// over from the existing entry with the same path. The cache is then cleared so the next read
    /// parses the new file.
    /// </summary>
    public async Task SaveManagementDocumentAsync(string projectPath, UpdateMonoSpecsManagementRequestDto request)
    {
        ArgumentNullException.ThrowIfNull(request);

        var gate = GetConfigCacheGate(GetConfigCacheKey(projectPath));
        await gate.WaitAsync();
        try
        {
            await ValidateManagementDocumentCoreAsync(projectPath, request);

            var configPath = ResolveConfigPath(projectPath);
            Directory.CreateDirectory(Path.GetDirectoryName(configPath)!);

            // Validation has just loaded this config, so it normally comes from the cache.
            var existingConfig = await GetConfigCoreAsync(projectPath);
            var repositories = NormalizeRepositoryInputs(request.Repositories);
            foreach (var repository in repositories)
            {
                // The existing path is trimmed and compared without case to the normalized request
                // path. For example, stored "Repos/Api " keeps its collapse setting when saved as
                // "repos/api". New or renamed paths get a null Ui, which the OmitNull serializer
                // leaves out of the file.
                repository.Ui = (existingConfig.Repositories ?? new List<MonoSpecsRepositoryConfig>())
                    .FirstOrDefault(existing => string.Equals(
                        existing.Path?.Trim(), repository.Path, StringComparison.OrdinalIgnoreCase))?.Ui;
            }

            var config = new MonoSpecsConfig
            {
                Version = NormalizeRequiredString(request.Version, DefaultMonoSpecsVersion),
                RepoDir = NormalizeRequiredString(request.RepoDirectory, DefaultRepoDirectory),
                CommitWhenArchive = request.CommitWhenArchive,
                Repositories = repositories,
                Metadata = MonoSpecsMetadataCodec.BuildNested(NormalizeMetadataInputs(request.Metadata))
            };

            var yaml = _serializer.Serialize(config).TrimEnd() + Environment.NewLine;
            await File.WriteAllTextAsync(configPath, yaml);
            InvalidateConfigCache(projectPath);
        }
        finally
        {
            gate.Release();
        }
    }

    /// <summary>
    /// Relative configured paths are resolved against the project root before scanning. Path gets
    /// the project-relative form, while RelativePath keeps the configured string. Example with
    /// project /p: "/p/repos/api" gives Path "repos/api" and RelativePath "/p/repos/api", while
    /// "repos/api" gives "repos/api" for both. Repositories the scanner rejects become placeholders
    /// with IsValidGitRepo false.
    /// </summary>
    private async Task<List<RepositoryInfoDto>> BuildRepositoryInfosAsync(
        string projectPath,
        IReadOnlyList<MonoSpecsRepositoryConfig> repositoryConfigs,
        bool includeMainRepository)
    {
        var repositories = new List<RepositoryInfoDto>();

        foreach (var repoConfig in repositoryConfigs)
        {
            var repoPath = Path.IsPathRooted(repoConfig.Path)
                ? repoConfig.Path
                : Path.Combine(projectPath, repoConfig.Path);

            var relativePath = Path.IsPathRooted(repoConfig.Path)
                ? Path.GetRelativePath(projectPath, repoConfig.Path)
                : repoConfig.Path;

            var repoInfo = await _repositoryScanner.ValidateRepositoryInfoAsync(repoPath);
            if (repoInfo == null)
            {
                repositories.Add(new RepositoryInfoDto
                {
                    Name = Path.GetFileName(repoConfig.Path),
                    Code = NormalizeOptionalString(repoConfig.Code),
                    DisplayName = NormalizeDisplayName(repoConfig),
                    Path = relativePath,
                    RelativePath = repoConfig.Path,
                    Type = repoConfig.Type,
                    Icon = RepositoryIconResolver.Resolve(repoConfig.Icon),
                    IsOptional = repoConfig.Optional,
                    Tags = repoConfig.Tags.ToList(),
                    CollapseToMore = repoConfig.Ui?.CollapseToMore ?? false,
                    Url = NormalizeOptionalString(repoConfig.Url),
                    IsValidGitRepo = false
                });

                continue;
            }

            // DisplayName and Type from the config replace the scanner's values only when they are
            // not blank. Icon, Optional, Tags, Code and CollapseToMore always come from the
            // config.
            if (!string.IsNullOrWhiteSpace(repoConfig.DisplayName))
            {
                repoInfo.DisplayName = repoConfig.DisplayName;
            }

            if (!string.IsNullOrWhiteSpace(repoConfig.Type))
            {
                repoInfo.Type = repoConfig.Type;
            }

            repoInfo.Icon = RepositoryIconResolver.Resolve(repoConfig.Icon);
            repoInfo.IsOptional = repoConfig.Optional;
            repoInfo.Tags = repoConfig.Tags.ToList();
            repoInfo.Code = NormalizeOptionalString(repoConfig.Code);
            repoInfo.CollapseToMore = repoConfig.Ui?.CollapseToMore ?? false;
            repoInfo.Path = relativePath;
            repoInfo.RelativePath = repoConfig.Path;
            // A URL found by the scanner wins. The configured URL is used only when the scanner
            // found none.
            repoInfo.Url = NormalizeOptionalString(repoInfo.Url) ?? NormalizeOptionalString(repoConfig.Url);
            repositories.Add(repoInfo);
        }

        // The main repository is added only when the scanner returns info for the project root,
        // and it always goes to index 0.
        if (includeMainRepository)
        {
            var mainRepository = await _repositoryScanner.GetRepositoryInfoAsync(projectPath);
            if (mainRepository != null)
            {
                mainRepository.Path = ".";
                mainRepository.RelativePath = ".";
                mainRepository.Icon = RepositoryIconResolver.Resolve(mainRepository.Icon);
                repositories.Insert(0, mainRepository);
            }
        }

        return repositories;
    }

    /// <summary>
    /// Returns copies because the cached config object is handed out by reference on every cache
    /// hit. Changes made by callers would otherwise leak into the cache. Non-MonoSpecs configs and
    /// null lists both give an empty list.
    /// </summary>
    private async Task<List<MonoSpecsRepositoryConfig>> LoadRepositoryConfigsAsync(string projectPath, MonoSpecsConfigDto config)
    {
        if (!config.IsMonoSpecs)
        {
            return new List<MonoSpecsRepositoryConfig>();
        }

        return (config.Repositories ?? new List<MonoSpecsRepositoryConfig>())
            .Select(CloneRepositoryConfig)
            .ToList();
    }

    /// <summary>
    /// Code, Icon, Tags and metadata come from the config, not the scanned info. Icon is the raw
    /// normalized string rather than the resolved one, so the editor shows what the file contains.
    /// Git state fields come only from the scan.
    /// </summary>
    private static MonoSpecsManagementRepositoryDto MapManagementRepository(RepositoryInfoDto repository, MonoSpecsRepositoryConfig config)
    {
        return new MonoSpecsManagementRepositoryDto
        {
            Name = repository.Name,
            Code = NormalizeOptionalString(config.Code),
            Path = repository.RelativePath,
            Url = repository.Url,
            DisplayName = NormalizeOptionalString(repository.DisplayName),
            Type = NormalizeOptionalString(repository.Type),
            Icon = NormalizeOptionalString(config.Icon),
            Optional = repository.IsOptional,
            Tags = config.Tags.ToList(),
            Metadata = config.MetadataEntries.Select(MapManagementMetadata).ToList(),
            IsValidGitRepo = repository.IsValidGitRepo,
            Branch = repository.Branch,
            HasUncommittedChanges = repository.HasUncommittedChanges,
            UnpushedCommitCount = repository.UnpushedCommitCount,
            HasTrackingBranch = repository.HasTrackingBranch,
            TrackingBranch = repository.TrackingBranch,
            AheadCount = repository.AheadCount,
            BehindCount = repository.BehindCount,
            SyncState = repository.SyncState
        };
    }

    /// <summary>
    /// Matches the placeholder built in BuildRepositoryInfosAsync, except that Path holds the
    /// configured string rather than a project-relative form.
    /// </summary>
    private static RepositoryInfoDto CreateRepositoryInfoFallback(MonoSpecsRepositoryConfig repositoryConfig)
    {
        return new RepositoryInfoDto
        {
            Name = Path.GetFileName(repositoryConfig.Path),
            Code = NormalizeOptionalString(repositoryConfig.Code),
            DisplayName = NormalizeDisplayName(repositoryConfig),
            Path = repositoryConfig.Path,
            RelativePath = repositoryConfig.Path,
            Type = repositoryConfig.Type,
            Icon = RepositoryIconResolver.Resolve(repositoryConfig.Icon),
            IsOptional = repositoryConfig.Optional,
            Tags = repositoryConfig.Tags.ToList(),
            Url = NormalizeOptionalString(repositoryConfig.Url),
            CollapseToMore = repositoryConfig.Ui?.CollapseToMore ?? false,
            IsValidGitRepo = false
        };
    }

    /// <summary>
    /// A value counts as missing when it is null, empty or whitespace only.
    /// </summary>
    private static List<MonoSpecsManagementFieldErrorDto> ValidateTopLevelFields(UpdateMonoSpecsManagementRequestDto request)
    {
        var errors = new List<MonoSpecsManagementFieldErrorDto>();

        if (string.IsNullOrWhiteSpace(request.Version))
        {
            errors.Add(CreateRequiredFieldError("version", "version 为必填项。"));
        }

        if (string.IsNullOrWhiteSpace(request.RepoDirectory))
        {
            errors.Add(CreateRequiredFieldError("repoDirectory", "repoDirectory 为必填项。"));
        }

        return errors;
    }

    /// <summary>
    /// Paths are compared after trimming and without case. A duplicate points back to the first
    /// index that used the path. Example: ["repos/a", " Repos/A "] flags repositories[1].path as a
    /// duplicate of repositories[0]. A URL is checked only when it is given, and it must parse as
    /// absolute.
    /// </summary>
    private static List<MonoSpecsManagementFieldErrorDto> ValidateRepositoryEntries(
        IReadOnlyList<MonoSpecsManagementRepositoryDto>? repositories)
    {
        var errors = new List<MonoSpecsManagementFieldErrorDto>();
        // Only the first occurrence is recorded, so a third copy also points at the first index.
        // Blank paths are never recorded, so several blanks each give only a required-field error.
        var seenPaths = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        if (repositories == null)
        {
            return errors;
        }

        for (var index = 0; index < repositories.Count; index++)
        {
            var repository = repositories[index];
            var fieldPrefix = $"repositories[{index}]";

            var normalizedPath = NormalizeOptionalString(repository.Path);
            if (string.IsNullOrWhiteSpace(normalizedPath))
            {
                errors.Add(CreateRequiredFieldError($"{fieldPrefix}.path", "仓库 path 为必填项。"));
            }
            else if (seenPaths.TryGetValue(normalizedPath, out var firstSeenIndex))
            {
                errors.Add(new MonoSpecsManagementFieldErrorDto
                {
                    Field = $"{fieldPrefix}.path",
                    Code = "MONOSPECS_DUPLICATE_REPOSITORY_PATH",
                    Message = $"仓库 path 与 repositories[{firstSeenIndex}].path 重复。"
                });
            }
            else
            {
                seenPaths[normalizedPath] = index;
            }

            var normalizedUrl = NormalizeOptionalString(repository.Url);
            if (!string.IsNullOrWhiteSpace(normalizedUrl) &&
                !Uri.TryCreate(normalizedUrl, UriKind.Absolute, out _))
            {
                errors.Add(new MonoSpecsManagementFieldErrorDto
                {
                    Field = $"{fieldPrefix}.url",
                    Code = "MONOSPECS_INVALID_REPOSITORY_URL",
                    Message = "仓库 url 必须是合法的绝对 URL。"
                });
            }

            if (RepositoryIconResolver.IsMalformedLucideReference(NormalizeOptionalString(repository.Icon)))
            {
                errors.Add(new MonoSpecsManagementFieldErrorDto
                {
                    Field = $"{fieldPrefix}.icon",
                    Code = "MONOSPECS_INVALID_ICON",
                    Message = "仓库 icon 的 lucide: 名称必须是小写字母、数字和单个连字符组成的 kebab-case，例如 lucide:git-branch。"
                });
            }
        }

        return errors;
    }

    private static MonoSpecsManagementFieldErrorDto CreateRequiredFieldError(string field, string message)
    {
        return new MonoSpecsManagementFieldErrorDto
        {
            Field = field,
            Code = "MONOSPECS_REQUIRED_FIELD",
            Message = message
        };
    }

    private static MonoSpecsManagementMetadataEntryDto MapManagementMetadata(MonoSpecsMetadataEntry entry)
    {
        return new MonoSpecsManagementMetadataEntryDto
        {
            Key = entry.Key,
            Value = entry.Value,
            ValueKind = entry.ValueKind
        };
    }

    /// <summary>
    /// Null keys and values become empty strings, and both are trimmed. ValueKind is not trimmed.
    /// Validation and saving both use this, so the codec checks exactly what will be written.
    /// </summary>
    private static List<MonoSpecsMetadataEntry> NormalizeMetadataInputs(
        IReadOnlyList<MonoSpecsManagementMetadataEntryDto>? entries)
    {
        if (entries == null)
        {
            return new List<MonoSpecsMetadataEntry>();
        }

        return entries.Select(entry => new MonoSpecsMetadataEntry
        {
            Key = (entry.Key ?? string.Empty).Trim(),
            Value = (entry.Value ?? string.Empty).Trim(),
            ValueKind = entry.ValueKind ?? string.Empty
        }).ToList();
    }

    /// <summary>
    /// Codec issues become field errors under the given prefix, for example "metadata[2].key" or
    /// "repositories[0].metadata[1].value".
    /// </summary>
    private static List<MonoSpecsManagementFieldErrorDto> ValidateMetadataEntries(
        IReadOnlyList<MonoSpecsManagementMetadataEntryDto>? entries,
        string fieldPrefix)
    {
        return MonoSpecsMetadataCodec.Validate(NormalizeMetadataInputs(entries))
            .Select<MonoSpecsMetadataIssue, MonoSpecsManagementFieldErrorDto>(issue => CreateMetadataFieldError(issue, fieldPrefix))
            .ToList();
    }

    private static List<MonoSpecsManagementFieldErrorDto> ValidateRepositoryMetadataEntries(
        IReadOnlyList<MonoSpecsManagementRepositoryDto>? repositories)
    {
        var errors = new List<MonoSpecsManagementFieldErrorDto>();
        if (repositories == null)
        {
            return errors;
        }

        for (var index = 0; index < repositories.Count; index++)
        {
            var repository = repositories[index];
            errors.AddRange(ValidateMetadataEntries(repository.Metadata, $"repositories[{index}].metadata"));
        }

        return errors;
    }

    /// <summary>
    /// Field selects the key or value suffix. Any issue kind not listed here maps to the
    /// value-invalid code.
    /// </summary>
    private static MonoSpecsManagementFieldErrorDto CreateMetadataFieldError(MonoSpecsMetadataIssue issue, string fieldPrefix)
    {
        var fieldSuffix = issue.Field == MonoSpecsMetadataField.Key ? "key" : "value";
        var field = $"{fieldPrefix}[{issue.Index}].{fieldSuffix}";

        return issue.Kind switch
        {
            MonoSpecsMetadataIssueKind.KeyRequired => new MonoSpecsManagementFieldErrorDto
            {
                Field = field,
                Code = "MONOSPECS_METADATA_KEY_REQUIRED",
                Message = "元数据 key 为必填项。"
            },
            MonoSpecsMetadataIssueKind.KeyInvalid => new MonoSpecsManagementFieldErrorDto
            {
                Field = field,
                Code = "MONOSPECS_METADATA_KEY_INVALID",
                Message = "元数据 key 的每一段都不能为空，也不能以 . 开头或结尾。"
            },
            MonoSpecsMetadataIssueKind.KeyDuplicate => new MonoSpecsManagementFieldErrorDto
            {
                Field = field,
                Code = "MONOSPECS_METADATA_KEY_DUPLICATE",
                Message = $"元数据 key 与 {fieldPrefix}[{issue.RelatedIndex}].key 重复。"
            },
            MonoSpecsMetadataIssueKind.KeyConflict => new MonoSpecsManagementFieldErrorDto
            {
                Field = field,
                Code = "MONOSPECS_METADATA_KEY_CONFLICT",
                Message = $"元数据 key 与 {fieldPrefix}[{issue.RelatedIndex}].key 冲突，一个是另一个的父级。"
            },
            _ => new MonoSpecsManagementFieldErrorDto
            {
                Field = field,
                Code = "MONOSPECS_METADATA_VALUE_INVALID",
                Message = "元数据 value 与 valueKind 不匹配。"
            }
        };
    }

    /// <summary>
    /// Tags are trimmed, blanks are dropped, and duplicates are removed without case, keeping the
    /// first spelling. Example: [" a", "A", "", "b"] becomes ["a", "b"]. A blank URL is stored as
    /// an empty string, while the other optional fields become null and are left out. The caller
    /// fills in Ui.
    /// </summary>
    private static List<MonoSpecsRepositoryConfig> NormalizeRepositoryInputs(
        IReadOnlyList<MonoSpecsManagementRepositoryDto>? repositories)
    {
        if (repositories == null || repositories.Count == 0)
        {
            return new List<MonoSpecsRepositoryConfig>();
        }

        return repositories.Select(repository => new MonoSpecsRepositoryConfig
        {
            Path = NormalizeRequiredString(repository.Path, string.Empty),
            Url = NormalizeOptionalString(repository.Url) ?? string.Empty,
            Code = NormalizeOptionalString(repository.Code),
            DisplayName = NormalizeOptionalString(repository.DisplayName),
            Type = NormalizeOptionalString(repository.Type),
            Icon = NormalizeOptionalString(repository.Icon),
            Optional = repository.Optional,
            Tags = repository.Tags
                .Select(tag => tag.Trim())
                .Where(tag => tag.Length > 0)
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList(),
            Ui = null,
            Metadata = MonoSpecsMetadataCodec.BuildNested(NormalizeMetadataInputs(repository.Metadata))
        }).ToList();
    }

    /// <summary>
    /// Tags and MetadataEntries get new lists and Ui gets a new object, so changing them on the
    /// copy does not touch the cached config.
    /// </summary>
    private static MonoSpecsRepositoryConfig CloneRepositoryConfig(MonoSpecsRepositoryConfig repository)
    {
        return new MonoSpecsRepositoryConfig
        {
            Path = repository.Path,
            Url = repository.Url,
            Code = repository.Code,
            DisplayName = repository.DisplayName,
            Type = repository.Type,
            Icon = repository.Icon,
            Optional = repository.Optional,
            Tags = repository.Tags.ToList(),
            Ui = repository.Ui is null
                ? null
                : new MonoSpecsRepositoryUiConfig
                {
                    CollapseToMore = repository.Ui.CollapseToMore
                },
            MetadataEntries = repository.MetadataEntries.ToList()
        };
    }

    /// <summary>
    /// Falls back to the last path segment after trailing separators are removed. Example:
    /// "repos/api/" gives "api".
    /// </summary>
    private static string NormalizeDisplayName(MonoSpecsRepositoryConfig repository)
    {
        return NormalizeOptionalString(repository.DisplayName)
            ?? Path.GetFileName(repository.Path.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
    }

    private static string NormalizeRequiredString(string? value, string fallback)
    {
        return NormalizeOptionalString(value) ?? fallback;
    }

    /// <summary>
    /// Blank input becomes null, and anything else is trimmed.
    /// </summary>
    private static string? NormalizeOptionalString(string? value) =>
        string.IsNullOrWhiteSpace(value) ? null : value.Trim();

    /// <summary>
    /// Throws with no field errors, unlike the reload and legacy exceptions.
    /// </summary>
    private static void EnsureMonoSpecsProject(MonoSpecsConfigDto config, string projectPath)
    {
        if (config.IsMonoSpecs)
        {
            return;
        }

        throw new MonoSpecsManagementValidationException(
            $"MonoSpecs configuration not found for project path: {projectPath}",
            "MONOSPECS_NOT_FOUND",
            null);
    }

    /// <summary>
    /// Returns an empty preview when the file is missing.
    /// </summary>
    private async Task<string> ReadYamlAsync(string projectPath)
    {
        var configPath = ResolveConfigPath(projectPath);
        if (!File.Exists(configPath))
        {
            return string.Empty;
        }

        return await File.ReadAllTextAsync(configPath);
    }

    private static string ResolveConfigPath(string projectPath)
    {
        return MonoSpecsPaths.GetConfigPath(projectPath);
    }

    /// <summary>
    /// CreateDirectory does nothing for folders that already exist, so this can be called on every
    /// initialisation.
    /// </summary>
    private static void EnsureOpenSpecDirectories(string projectPath)
    {
        Directory.CreateDirectory(Path.Combine(projectPath, "openspec", "changes", "archive"));
        Directory.CreateDirectory(Path.Combine(projectPath, "openspec", "specs"));
    }

    /// <summary>
    /// The key uses the project path exactly as given. Different spellings of the same folder
    /// therefore get separate cache entries and may hash to different gates.
    /// </summary>
    private static string GetConfigCacheKey(string projectPath) => $"monospecs_config_{projectPath}";

    private void PublishConfigCache(string cacheKey, MonoSpecsConfigDto config)
    {
        _cache.Set(cacheKey, config, new MemoryCacheEntryOptions
        {
            AbsoluteExpirationRelativeToNow = ConfigCacheLifetime
        });
    }

    /// <summary>
    /// Masking with int.MaxValue clears the sign bit so the modulo is never negative. Example: hash
    /// -7 becomes 2147483641, and 2147483641 % 64 is 57. String hashes change between processes,
    /// but the gates only exist in memory.
    /// </summary>
    private static SemaphoreSlim GetConfigCacheGate(string cacheKey)
    {
        var gateIndex = (StringComparer.Ordinal.GetHashCode(cacheKey) & int.MaxValue) % ConfigCacheGates.Length;
        return ConfigCacheGates[gateIndex];
    }

    /// <summary>
    /// Uses one configFile field error that repeats the exception's code and message.
    /// </summary>
    private static MonoSpecsManagementValidationException CreateReloadValidationException(string message, string errorCode)
    {
        return new MonoSpecsManagementValidationException(
            message,
            errorCode,
            new[]
            {
                new MonoSpecsManagementFieldErrorDto
                {
                    Field = "configFile",
                    Code = errorCode,
                    Message = message
                }
            });
    }

    /// <summary>
    /// Appends "&lt;dir&gt;/" only when no equivalent line already exists. A blank repo directory
    /// falls back to "repos". When the file does not end in '\n', a newline is written first.
    /// Example: content "bin" gets "\nrepos/\n" appended.
    /// </summary>
    private static async Task EnsureGitIgnoreAsync(string projectPath, string repoDirectory)
    {
        var normalizedRepoDirectory = NormalizeGitIgnorePath(repoDirectory);
        if (string.IsNullOrWhiteSpace(normalizedRepoDirectory))
        {
            normalizedRepoDirectory = DefaultRepoDirectory;
        }

        var gitIgnorePath = Path.Combine(projectPath, ".gitignore");
        var desiredEntry = $"{normalizedRepoDirectory}/";
        var existingContent = File.Exists(gitIgnorePath)
            ? await File.ReadAllTextAsync(gitIgnorePath)
            : string.Empty;

        if (ContainsGitIgnoreEntry(existingContent, normalizedRepoDirectory))
        {
            return;
        }

        var prefix = string.IsNullOrEmpty(existingContent) || existingContent.EndsWith('\n')
            ? string.Empty
            : Environment.NewLine;

        await File.AppendAllTextAsync(gitIgnorePath, prefix + desiredEntry + Environment.NewLine);
    }

    /// <summary>
    /// Comment lines and '!' negations are skipped. The other lines are normalized like the target
    /// and compared without case, so "./repos/", "/repos" and "repos" all count as the entry for
    /// "repos".
    /// </summary>
    private static bool ContainsGitIgnoreEntry(string content, string repoDirectory)
    {
        if (string.IsNullOrWhiteSpace(content))
        {
            return false;
        }

        return content
            .Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
            .Select(line => line.Trim())
            .Where(line => line.Length > 0 && !line.StartsWith('#') && !line.StartsWith('!'))
            .Any(line => string.Equals(NormalizeGitIgnorePath(line), repoDirectory, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Trims whitespace, turns backslashes into forward slashes, removes one leading "./", then
    /// strips slashes from both ends. Example: " .\repos\ " gives "./repos/", then "repos/", then
    /// "repos".
    /// </summary>
    private static string NormalizeGitIgnorePath(string path)
    {
        var normalized = NormalizeOptionalString(path)?.Replace('\\', '/') ?? string.Empty;
        if (normalized.StartsWith("./", StringComparison.Ordinal))
        {
            normalized = normalized[2..];
        }

        return normalized.Trim('/').Trim();
    }

    /// <summary>
    /// Throws when either legacy key holds a non-blank string. A missing config file passes this
    /// check.
    /// </summary>
    private async Task EnsureNoLegacyWorkspaceFieldsAsync(string projectPath)
    {
        var legacyFields = await GetLegacyWorkspaceFieldsAsync(projectPath);
        if (legacyFields.Count == 0)
        {
            return;
        }

        throw CreateLegacyWorkspaceException(legacyFields);
    }

    private async Task<HashSet<string>> GetLegacyWorkspaceFieldsAsync(string projectPath)
    {
        var configPath = ResolveConfigPath(projectPath);
        if (!File.Exists(configPath))
        {
            return new HashSet<string>();
        }

        var yaml = await File.ReadAllTextAsync(configPath);
        var deserializer = new DeserializerBuilder()
            .IgnoreUnmatchedProperties()
            .Build();

        // The raw YAML is read as an untyped top-level mapping, separate from the typed parse. An
        // empty document gives null, which means no legacy fields.
        var configObject = deserializer.Deserialize<Dictionary<object, object?>>(yaml);
        if (configObject == null)
        {
            return new HashSet<string>();
        }

        var legacyFields = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        // Only string values count. A nested mapping or list under the key is not reported.
        if (HasNonEmptyStringValue(configObject, "workspace"))
        {
            legacyFields.Add("workspace");
        }

        // Both the snake_case and the camelCase spelling are reported as one "githubOrg" field.
        if (HasNonEmptyStringValue(configObject, "github_org", "githubOrg"))
        {
            legacyFields.Add("githubOrg");
        }

        return legacyFields;
    }

    private static bool HasNonEmptyStringValue(IReadOnlyDictionary<object, object?> configObject, params string[] keys)
    {
        foreach (var key in keys)
        {
            if (configObject.TryGetValue(key, out var value) &&
                value is string stringValue &&
                !string.IsNullOrWhiteSpace(stringValue))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Adds one field error for each legacy field found, and all of them share the same code.
    /// </summary>
    private static MonoSpecsManagementValidationException CreateLegacyWorkspaceException(IReadOnlyCollection<string> legacyFields)
    {
        var errors = new List<MonoSpecsManagementFieldErrorDto>();
        if (legacyFields.Contains("workspace"))
        {
            errors.Add(new MonoSpecsManagementFieldErrorDto
            {
                Field = "workspace",
                Code = "MONOSPECS_UNSUPPORTED_LEGACY_WORKSPACE_CONFIG",
                Message = "VSCode Workspace 导入已移除。请将 workspace 文件中的仓库逐项迁移到 repositories。"
            });
        }

        if (legacyFields.Contains("githubOrg"))
        {
            errors.Add(new MonoSpecsManagementFieldErrorDto
            {
                Field = "githubOrg",
                Code = "MONOSPECS_UNSUPPORTED_LEGACY_WORKSPACE_CONFIG",
                Message = "github_org 已不再受支持。请为每个 repositories 条目显式写入最终 url。"
            });
        }

        return new MonoSpecsManagementValidationException(
            "Legacy MonoSpecs workspace configuration is no longer supported. Migrate to explicit repositories.",
            "MONOSPECS_UNSUPPORTED_LEGACY_WORKSPACE_CONFIG",
            errors);
    }

    private static MonoSpecsManagementValidationException CreateInvalidConfigurationException(
        string projectPath,
        Exception innerException)
    {
        var detail = "Existing .tallatia/monospecs.yaml is invalid. Fix or remove it before initializing MonoSpecs again.";
        return new MonoSpecsManagementValidationException(
            $"Existing MonoSpecs configuration is invalid for project path: {projectPath}",
            "MONOSPECS_INVALID_CONFIGURATION",
            new[]
            {
                new MonoSpecsManagementFieldErrorDto
                {
                    Field = "configFile",
                    Code = "MONOSPECS_INVALID_CONFIGURATION",
                    Message = detail
                }
            });
    }

    /// <summary>
    /// Only removes the entry. The next GetConfigCoreAsync reparses the file and caches the result
    /// again.
    /// </summary>
    private void InvalidateConfigCache(string projectPath)
    {
        _cache.Remove(GetConfigCacheKey(projectPath));
    }
}

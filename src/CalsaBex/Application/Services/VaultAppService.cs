/*
 * Exposes the vault registry (list, create, update, delete) and read-only browsing of a vault's
 * files on disk, and can open a vault folder in code-server. Create and update first validate and
 * normalize the request. For the coderef and obsidian types they then run a bootstrap step, which
 * may clone a Git remote and write required files, and only then write the registry store; a
 * bootstrap that throws therefore leaves the store unchanged. Listing, preview and launch find the
 * vault through RequireVaultAsync, and every caller-supplied relative path goes through
 * NormalizeRelativePath and ResolveFilePath so it stays under the vault root. Errors the user can
 * act on are thrown as BusinessException with the PCode.Vault codes below, while disk conditions
 * such as a missing root come back as status strings in the response objects.
 */
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.DomainServices;
using System.Text;
using System.Text.Json;
using Volo.Abp;
using Volo.Abp.Application.Services;
using Microsoft.Extensions.Logging;
using YamlDotNet.Core;
using YamlDotNet.RepresentationModel;

namespace CalsaBex.Application.Services;

/// <summary>
/// Vault 注册表与只读文件服务实现。
/// </summary>
public class VaultAppService : ApplicationService, IVaultAppService
{
    /// <summary>
    /// Codes carried by the BusinessException instances this service throws about vaults. They are
    /// public, so other code can compare them against a caught exception's code. The one code not
    /// listed here is the code-server disabled code, which OpenInCodeServerAsync writes inline.
    /// </summary>
    public const string VaultIdRequiredCode = "PCode.Vault.IdRequired";
    public const string VaultNameRequiredCode = "PCode.Vault.NameRequired";
    public const string VaultPathRequiredCode = "PCode.Vault.PathRequired";
    public const string VaultPhysicalPathInvalidCode = "PCode.Vault.PhysicalPathInvalid";
    public const string VaultNotFoundCode = "PCode.Vault.NotFound";
    public const string VaultRelativePathRequiredCode = "PCode.Vault.RelativePathRequired";
    public const string VaultRelativePathTraversalCode = "PCode.Vault.RelativePathTraversal";
    public const string VaultFileNotFoundCode = "PCode.Vault.FileNotFound";
    public const string VaultFilePathInvalidCode = "PCode.Vault.FilePathInvalid";
    public const string VaultLaunchRootMissingCode = "PCode.Vault.LaunchRootMissing";
    public const string VaultLaunchPathNotFoundCode = "PCode.Vault.LaunchPathNotFound";
    public const string VaultLocalCleanupFailedCode = "PCode.Vault.LocalCleanupFailed";
    public const string VaultReservedTypeCode = "PCode.Vault.ReservedType";
    public const string VaultReservedMutationCode = "PCode.Vault.ReservedMutation";
    public const string VaultCodeRefIndexInvalidCode = "PCode.Vault.CodeRefIndexInvalid";
    public const string VaultGitUrlInvalidCode = "PCode.Vault.GitUrlInvalid";
    public const string VaultGitUrlNotSupportedCode = "PCode.Vault.GitUrlNotSupported";
    public const string VaultCodeRefCloneFailedCode = "PCode.Vault.CodeRefCloneFailed";
    /// <summary>
    /// Canonical lower-case type names. NormalizeVaultType maps any casing of these inputs onto
    /// exactly these strings, so the store and the API only ever see 'coderef' and 'obsidian'.
    /// </summary>
    public const string CodeRefVaultType = "coderef";
    public const string ObsidianVaultType = "obsidian";
    public const string VaultObsidianAppConfigInvalidCode = "PCode.Vault.ObsidianAppConfigInvalid";
    /// <summary>
    /// Used when a request gives no type. It is also the open mode passed to the code-server launch
    /// target, whatever the vault's own type is.
    /// </summary>
    private const string DefaultVaultType = "folder";
    /// <summary>
    /// Fixed layout of a coderef vault root: a docs folder, a repos folder, a guide file and a YAML
    /// index. The index's schemaVersion value is CodeRefSchemaVersion.
    /// </summary>
    private const string CodeRefDocsDirectoryName = "docs";
    private const string CodeRefReposDirectoryName = "repos";
    private const string CodeRefAgentsFileName = "AGENTS.md";
    private const string CodeRefIndexFileName = "index.yaml";
    private const string CodeRefSchemaVersion = "1";
    /// <summary>
    /// The obsidian bootstrap only ensures this folder and an app.json that parses as a JSON
    /// object. The minimal empty object is written only when app.json does not exist.
    /// </summary>
    private const string ObsidianConfigDirectoryName = ".obsidian";
    private const string ObsidianAppConfigFileName = "app.json";
    private const string MinimalObsidianAppConfig = "{}";
    /// <summary>
    /// Cap on the entries returned by one directory listing. Directories are placed before files,
    /// so a folder with more than 500 subfolders returns no files at all.
    /// </summary>
    private const int FileEnumerationLimit = 500;
    /// <summary>
    /// 256 * 1024 = 262,144 bytes. A file with a supported extension that is larger than this is
    /// reported as file-too-large and is never read.
    /// </summary>
    private const int PreviewByteLimit = 256 * 1024;
    /// <summary>
    /// Values of LocalFilesDeletionStatus in the delete response. The missing-path value is also
    /// used as the Status of listings and previews whose vault root is gone or cannot be read.
    /// </summary>
    private const string LocalFilesNotRequestedStatus = "not-requested";
    private const string LocalFilesDeletedStatus = "deleted";
    private const string LocalFilesMissingPathStatus = "missing-path";

    /// <summary>
    /// UTF-8 without a byte order mark. Every file this service writes (AGENTS.md, index.yaml and
    /// app.json) uses it.
    /// </summary>
    private static readonly UTF8Encoding Utf8NoBom = new(false);
    /// <summary>
    /// Paths compare case-insensitively on Windows and ordinally elsewhere. This comparison is used
    /// by the filesystem-root check and by the submodule prefix test and de-duplication.
    /// ResolveFilePath does not use it and always ignores case.
    /// </summary>
    private static readonly StringComparison PathComparison = OperatingSystem.IsWindows()
        ? StringComparison.OrdinalIgnoreCase
        : StringComparison.Ordinal;
    /// <summary>
    /// Extensions eligible for text preview. They are matched case-insensitively against
    /// FileInfo.Extension, which includes the leading dot. A file named '.gitignore' or '.env' has
    /// its whole name as its extension and matches. 'app.code-workspace' yields '.code-workspace'.
    /// A name without a dot, such as 'Dockerfile', has no extension and is never previewable.
    /// </summary>
    private static readonly HashSet<string> SupportedTextExtensions = new(StringComparer.OrdinalIgnoreCase)
    {
        ".cs",
        ".csproj",
        ".css",
        ".csv",
        ".env",
        ".gitignore",
        ".go",
        ".graphql",
        ".h",
        ".hbs",
        ".html",
        ".ini",
        ".java",
        ".js",
        ".json",
        ".jsx",
        ".log",
        ".md",
        ".mjs",
        ".props",
        ".ps1",
        ".py",
        ".rb",
        ".rs",
        ".scss",
        ".sh",
        ".sln",
        ".sql",
        ".svg",
        ".targets",
        ".toml",
        ".ts",
        ".tsx",
        ".txt",
        ".xml",
        ".yaml",
        ".yml",
        ".code-workspace",
        ".canvas"
    };

    /// <summary>
    /// Create, update, delete and list go through the registry store. RequireVaultAsync, used by
    /// browsing and launching, asks the system-managed service first and then the lookup. The
    /// code-server pair is used only by OpenInCodeServerAsync.
    /// </summary>
    private readonly IVaultRegistryStore _vaultRegistryStore;
    private readonly IVaultLookup _vaultLookup;
    private readonly ISystemManagedVaultService _systemManagedVaultService;
    private readonly IGitService _gitService;
    private readonly VsCodeServerManager _vsCodeServerManager;
    private readonly VsCodeServerSettingsService _vsCodeServerSettingsService;
    private readonly ILogger<VaultAppService> _logger;

    public VaultAppService(
        IVaultRegistryStore vaultRegistryStore,
        IVaultLookup vaultLookup,
        ISystemManagedVaultService systemManagedVaultService,
        IGitService gitService,
        VsCodeServerManager vsCodeServerManager,
        VsCodeServerSettingsService vsCodeServerSettingsService,
        ILogger<VaultAppService> logger)
    {
        _vaultRegistryStore = vaultRegistryStore;
        _vaultLookup = vaultLookup;
        _systemManagedVaultService = systemManagedVaultService;
        _gitService = gitService;
        _vsCodeServerManager = vsCodeServerManager;
        _vsCodeServerSettingsService = vsCodeServerSettingsService;
        _logger = logger;
    }

    /// <summary>
    /// 获取 Vault 列表。
    /// </summary>
    /// <param name="cancellationToken">取消令牌。</param>
    /// <returns>Vault 列表响应。</returns>
    public async Task<VaultListResponseDto> GetListAsync(CancellationToken cancellationToken = default)
    {
        // Awaited before ListAsync, so whatever it ensures is in place before the store is read.
        await _systemManagedVaultService.EnsureAllSystemManagedVaultsAsync(cancellationToken);
        var items = await _vaultRegistryStore.ListAsync(cancellationToken);

        // GeneratedAtUtc is the time this response is built. MapVaultItem is called without
        // diagnostics, so each item gets an empty BootstrapDiagnostics list and its stored type
        // normalized again.
        return new VaultListResponseDto
        {
            GeneratedAtUtc = DateTime.UtcNow,
            Items = items.Select(item => MapVaultItem(item)).ToList()
        };
    }

    /// <summary>
    /// 创建 Vault 注册表条目。
    /// </summary>
    /// <param name="input">创建请求。</param>
    /// <param name="cancellationToken">取消令牌。</param>
    /// <returns>已创建的 Vault 条目。</returns>
    public async Task<VaultItemDto> CreateAsync(CreateVaultRequestDto input, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(input);

        // The order of these checks decides which error the caller sees first: name, then type
        // plus Git URL, then reserved type, then path. For example, a reserved type sent with a
        // Git URL fails with GitUrlNotSupported before the reserved-type check runs.
        var normalizedName = NormalizeRequiredText(input.Name, VaultNameRequiredCode, "Vault name is required.");
        var normalizedType = NormalizeVaultType(input.Type);
        var normalizedGitUrl = NormalizeOptionalGitUrl(input.GitUrl, normalizedType);
        RejectIfReservedVaultType(normalizedType);
        // Only coderef and obsidian may name a directory that does not exist yet, because their
        // bootstrap creates it. Every other type must point at an existing directory.
        var normalizedPhysicalPath = NormalizeRequiredDirectoryPath(input.PhysicalPath, ShouldAllowDirectoryCreation(normalizedType));
        // Stays empty for every type except coderef; the obsidian bootstrap reports no
        // diagnostics.
        var bootstrapDiagnostics = new List<VaultBootstrapDiagnosticDto>();

        // Bootstrap runs before the registry write. A failed clone, an invalid index.yaml or an
        // unwritable path throws and no entry is created. Files already written or cloned on disk
        // before the failure stay where they are.
        if (IsCodeRefVaultType(normalizedType))
        {
            bootstrapDiagnostics = await EnsureCodeRefBootstrapAsync(
                normalizedName,
                normalizedPhysicalPath,
                normalizedGitUrl,
                cancellationToken);
        }

        if (IsObsidianVaultType(normalizedType))
        {
            await EnsureObsidianBootstrapAsync(normalizedPhysicalPath, normalizedGitUrl, cancellationToken);
        }

        // The Git URL is passed after the cancellation token as a trailing argument. It is null
        // when no URL was given.
        var createdVault = await _vaultRegistryStore.CreateAsync(
            normalizedName,
            normalizedType,
            normalizedPhysicalPath,
            cancellationToken,
            normalizedGitUrl);

        // The diagnostics gathered during bootstrap go back only in this response; they are not
        // passed to the store.
        return MapVaultItem(createdVault, bootstrapDiagnostics);
    }

    /// <summary>
    /// 更新 Vault 注册表条目。
    /// </summary>
    /// <param name="id">Vault Id。</param>
    /// <param name="input">更新请求。</param>
    /// <param name="cancellationToken">取消令牌。</param>
    /// <returns>已更新的 Vault 条目。</returns>
    public async Task<VaultItemDto> UpdateAsync(string id, UpdateVaultRequestDto input, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(input);

        // Reserved ids are rejected before the body is checked. A system-managed or project-scoped
        // id therefore fails with ReservedMutation even when the name or path is empty.
        var normalizedId = NormalizeRequiredText(id, VaultIdRequiredCode, "Vault id is required.");
        ThrowIfReservedVaultMutation(normalizedId);
        var normalizedName = NormalizeRequiredText(input.Name, VaultNameRequiredCode, "Vault name is required.");
        var normalizedType = NormalizeVaultType(input.Type);
        var normalizedGitUrl = NormalizeOptionalGitUrl(input.GitUrl, normalizedType);
        RejectIfReservedVaultType(normalizedType);
        var normalizedPhysicalPath = NormalizeRequiredDirectoryPath(input.PhysicalPath, ShouldAllowDirectoryCreation(normalizedType));

        // Existence is checked before bootstrapping, so an unknown id fails with NotFound before
        // any clone happens or any file is written at the new path.
        var existed = await _vaultRegistryStore.FindAsync(normalizedId, cancellationToken);
        if (existed == null)
        {
            throw new BusinessException(VaultNotFoundCode, $"Vault '{normalizedId}' was not found.");
        }

        var bootstrapDiagnostics = new List<VaultBootstrapDiagnosticDto>();

        // Bootstrap runs on every update of a coderef or obsidian vault, not only when the type
        // changes. Each time it rewrites index.yaml, which puts the canonical keys back and sets
        // title to the new name.
        if (IsCodeRefVaultType(normalizedType))
        {
            bootstrapDiagnostics = await EnsureCodeRefBootstrapAsync(
                normalizedName,
                normalizedPhysicalPath,
                normalizedGitUrl,
                cancellationToken);
        }

        if (IsObsidianVaultType(normalizedType))
        {
            await EnsureObsidianBootstrapAsync(normalizedPhysicalPath, normalizedGitUrl, cancellationToken);
        }

        var updatedVault = await _vaultRegistryStore.UpdateAsync(
            normalizedId,
            normalizedName,
            normalizedType,
            normalizedPhysicalPath,
            cancellationToken,
            normalizedGitUrl);
        // A null from the store is also reported as NotFound. Any bootstrap effects on disk remain
        // in that case.
        if (updatedVault == null)
        {
            throw new BusinessException(VaultNotFoundCode, $"Vault '{normalizedId}' was not found.");
        }

        return MapVaultItem(updatedVault, bootstrapDiagnostics);
    }

    /// <summary>
    /// 删除 Vault 注册表条目。
    /// </summary>
    /// <param name="id">Vault Id。</param>
    /// <param name="cancellationToken">取消令牌。</param>
    /// <returns>删除结果。</returns>
    public async Task<DeleteVaultResponseDto> DeleteAsync(string id, bool deleteLocalFiles = false, CancellationToken cancellationToken = default)
    {
        var normalizedId = NormalizeRequiredText(id, VaultIdRequiredCode, "Vault id is required.");
        ThrowIfReservedVaultMutation(normalizedId);
        var existingVault = await _vaultRegistryStore.FindAsync(normalizedId, cancellationToken);
        if (existingVault == null)
        {
            throw new BusinessException(VaultNotFoundCode, $"Vault '{normalizedId}' was not found.");
        }

        // Local files are removed before the registry entry. If removal throws
        // (LocalCleanupFailed, or an invalid or root target path), the entry is kept. A directory
        // that no longer exists is not an error and yields missing-path.
        var localFilesDeletionStatus = deleteLocalFiles
            ? DeleteLocalFiles(existingVault)
            : LocalFilesNotRequestedStatus;
        // Only the deleted status counts as true; not-requested and missing-path both give false.
        var localFilesDeleted = string.Equals(localFilesDeletionStatus, LocalFilesDeletedStatus, StringComparison.Ordinal);
        // If the store reports that nothing was deleted, NotFound is thrown, even when local files
        // were already removed above.
        var deleted = await _vaultRegistryStore.DeleteAsync(normalizedId, cancellationToken);
        if (!deleted)
        {
            throw new BusinessException(VaultNotFoundCode, $"Vault '{normalizedId}' was not found.");
        }

        // Deleted is always true here, because every failure path above throws instead.
        return new DeleteVaultResponseDto
        {
            Id = normalizedId,
            Deleted = true,
            DeleteLocalFilesRequested = deleteLocalFiles,
            LocalFilesDeletionStatus = localFilesDeletionStatus,
            LocalFilesDeleted = localFilesDeleted
        };
    }

    /// <summary>
    /// 获取指定 Vault 的文件列表。
    /// </summary>
    /// <param name="id">Vault Id。</param>
    /// <param name="relativePath">相对路径。</param>
    /// <param name="cancellationToken">取消令牌。</param>
    /// <returns>文件列表响应。</returns>
    public async Task<VaultFileListResponseDto> GetFilesAsync(string id, string? relativePath = null, CancellationToken cancellationToken = default)
    {
        // Resolves system-managed ids as well as registered ones.
        var vault = await RequireVaultAsync(id, cancellationToken);
        // A vault whose root directory is gone returns a missing-path response instead of
        // throwing.
        if (!Directory.Exists(vault.PhysicalPath))
        {
            return CreateMissingPathFileListResponse(vault);
        }

        try
        {
            // Path validation runs inside the try block. Its BusinessExceptions are not matched by
            // the IO filter below and still reach the caller.
            var normalizedRelativePath = NormalizeOptionalRelativePath(relativePath);
            // An empty or whitespace relativePath lists the root itself. Any other value is
            // checked for traversal and resolved under the root.
            var directoryPath = string.IsNullOrEmpty(normalizedRelativePath)
                ? vault.PhysicalPath
                : ResolveFilePath(vault.PhysicalPath, normalizedRelativePath);

            // A path that names a file is rejected, because only directories can be listed.
            if (File.Exists(directoryPath))
            {
                throw new BusinessException(VaultFilePathInvalidCode, "The requested vault path must point to a directory.");
            }

            if (!Directory.Exists(directoryPath))
            {
                throw new BusinessException(
                    VaultFileNotFoundCode,
                    $"Directory '{normalizedRelativePath}' was not found in vault '{vault.Id}'.");
            }

            // Only the immediate level is enumerated. Directories and files are each sorted
            // case-insensitively by name, and directories come first, so folders always precede
            // files. Every entry is built, with its FileInfo or DirectoryInfo, before the cap is
            // applied, so a large folder is scanned in full.
            var directories = Directory.EnumerateDirectories(directoryPath, "*", SearchOption.TopDirectoryOnly)
                .Select(fullPath => CreateDirectoryEntry(vault.PhysicalPath, fullPath))
                .OrderBy(item => item.FileName, StringComparer.OrdinalIgnoreCase)
                .ToList();
            var files = Directory.EnumerateFiles(directoryPath, "*", SearchOption.TopDirectoryOnly)
                .Select(fullPath => CreateFileEntry(vault.PhysicalPath, fullPath))
                .OrderBy(item => item.FileName, StringComparer.OrdinalIgnoreCase)
                .ToList();
            // TotalFileCount counts directories as well as files. With 600 entries, 500 are
            // returned, IsTruncated is true and TotalFileCount is 600.
            var allItems = directories.Concat(files).ToList();
            var items = allItems
                .Take(FileEnumerationLimit)
                .ToList();

            // Status ready is returned for any successful read. An empty folder gives ready with
            // no items and a TotalFileCount of 0.
            return new VaultFileListResponseDto
            {
                VaultId = vault.Id,
                VaultName = vault.Name,
                PhysicalPath = vault.PhysicalPath,
                Status = "ready",
                IsTruncated = allItems.Count > FileEnumerationLimit,
                TotalFileCount = allItems.Count,
                Items = items
            };
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // IO and permission errors during enumeration or while reading entry metadata are
            // logged. They are turned into a response with missing-path status and the
            // root-unreadable code, even when the requested path was a subfolder.
            _logger.LogWarning(
                ex,
                "Failed to enumerate files for vault '{VaultId}' at '{PhysicalPath}'.",
                vault.Id,
                vault.PhysicalPath);

            return new VaultFileListResponseDto
            {
                VaultId = vault.Id,
                VaultName = vault.Name,
                PhysicalPath = vault.PhysicalPath,
                Status = LocalFilesMissingPathStatus,
                ErrorCode = "root-unreadable",
                Message = "The vault directory could not be read.",
                Items = [],
                TotalFileCount = 0
            };
        }
    }

    /// <summary>
    /// 读取指定 Vault 中文件的只读预览。
    /// </summary>
    /// <param name="id">Vault Id。</param>
    /// <param name="relativePath">相对路径。</param>
    /// <param name="cancellationToken">取消令牌。</param>
    /// <returns>文件预览结果。</returns>
    public async Task<VaultFilePreviewResponseDto> GetFilePreviewAsync(string id, string relativePath, CancellationToken cancellationToken = default)
    {
        var vault = await RequireVaultAsync(id, cancellationToken);
        if (!Directory.Exists(vault.PhysicalPath))
        {
            // When the root is gone, the requested path is only trimmed and echoed back. Traversal
            // checks run only when the root exists.
            return CreateMissingPathPreviewResponse(vault, relativePath?.Trim() ?? string.Empty);
        }

        // Unlike listing, a preview needs a non-empty path. A blank path throws
        // RelativePathRequired.
        var normalizedRelativePath = NormalizeRelativePath(relativePath);
        var fullPath = ResolveFilePath(vault.PhysicalPath, normalizedRelativePath);

        // File.Exists is false for a directory, so a path that names a folder fails here with
        // FileNotFound.
        if (!File.Exists(fullPath))
        {
            throw new BusinessException(
                VaultFileNotFoundCode,
                $"File '{normalizedRelativePath}' was not found in vault '{vault.Id}'.");
        }

        var fileInfo = new FileInfo(fullPath);
        if ((fileInfo.Attributes & FileAttributes.Directory) == FileAttributes.Directory)
        {
            throw new BusinessException(VaultFilePathInvalidCode, "The requested vault path must point to a file.");
        }

        // The path in the response is recomputed from the resolved full path and uses forward
        // slashes. On Windows, an input of 'docs\a.md' comes back as 'docs/a.md'.
        var normalizedRelative = ToVaultRelativePath(vault.PhysicalPath, fullPath);
        var extension = fileInfo.Extension ?? string.Empty;
        // Base response shared by every outcome below. Each branch fills in Status, ErrorCode and
        // Message with a record with-expression. PreviewSupported here reflects only the
        // extension.
        var response = new VaultFilePreviewResponseDto
        {
            VaultId = vault.Id,
            VaultName = vault.Name,
            PhysicalPath = vault.PhysicalPath,
            RelativePath = normalizedRelative,
            FileName = fileInfo.Name,
            Extension = extension,
            SizeBytes = fileInfo.Exists ? fileInfo.Length : 0,
            LastModifiedUtc = fileInfo.Exists ? fileInfo.LastWriteTimeUtc : null,
            PreviewSupported = IsTextPreviewSupported(extension)
        };

        // Zero-length files are reported as empty and previewable whatever their extension,
        // because this check comes before the extension test. An empty .png gives status empty,
        // not unsupported.
        if (fileInfo.Length == 0)
        {
            return response with
            {
                Status = "empty",
                ErrorCode = "empty-file",
                Message = "The selected file is empty.",
                PreviewSupported = true,
                Content = string.Empty
            };
        }

        // The extension is checked before the size, so a 10 MB .png is reported as
        // unsupported-extension, not file-too-large.
        if (!IsTextPreviewSupported(extension))
        {
            return response with
            {
                Status = "unsupported",
                ErrorCode = "unsupported-extension",
                Message = "This file type is not previewable in the current vault browser."
            };
        }

        // The limit applies to the size on disk. A 262,145-byte .md file is refused without being
        // read.
        if (fileInfo.Length > PreviewByteLimit)
        {
            return response with
            {
                Status = "unsupported",
                ErrorCode = "file-too-large",
                Message = $"Files larger than {PreviewByteLimit} bytes are not previewable."
            };
        }

        try
        {
            var bytes = await File.ReadAllBytesAsync(fullPath, cancellationToken);
            // Any zero byte marks the file as binary. This also rejects UTF-16 text, because its
            // ASCII characters are stored with zero bytes.
            if (bytes.Any(b => b == 0))
            {
                return response with
                {
                    Status = "unsupported",
                    ErrorCode = "binary-file",
                    Message = "Binary files are not previewable in the current vault browser."
                };
            }

            // The throwing decoder makes invalid UTF-8 raise DecoderFallbackException, which is
            // handled below, instead of inserting replacement characters. A leading byte order
            // mark is kept in the content as U+FEFF.
            var content = new UTF8Encoding(false, true).GetString(bytes);
            return response with
            {
                Status = string.IsNullOrEmpty(content) ? "empty" : "text",
                ErrorCode = string.IsNullOrEmpty(content) ? "empty-file" : null,
                Message = string.IsNullOrEmpty(content) ? "The selected file is empty." : null,
                PreviewSupported = true,
                Content = content
            };
        }
        catch (DecoderFallbackException ex)
        {
            // Invalid encoding is logged at information level only and returned as
            // unsupported-encoding.
            _logger.LogInformation(
                ex,
                "Rejected vault preview for '{RelativePath}' because the content is not valid UTF-8 text.",
                normalizedRelative);

            return response with
            {
                Status = "unsupported",
                ErrorCode = "unsupported-encoding",
                Message = "The selected file uses an unsupported text encoding."
            };
        }
        catch (IOException ex)
        {
            // IO errors during the read become read-failed. Other exceptions, including
            // UnauthorizedAccessException and cancellation, propagate to the caller.
            _logger.LogWarning(ex, "Failed to read vault preview for '{RelativePath}'.", normalizedRelative);

            return response with
            {
                Status = "unsupported",
                ErrorCode = "read-failed",
                Message = "The selected file could not be read."
            };
        }
    }

    /// <summary>
    /// Builds a code-server launch for a vault folder. It checks that the feature is enabled, finds
    /// the vault and picks the folder to open. It then asks the manager for a launch context, a
    /// runtime snapshot and a runtime description, and combines them with the launch language into
    /// the response.
    /// </summary>
    public async Task<VsCodeServerLaunchResponseDto> OpenInCodeServerAsync(
        string id,
        string? relativePath = null,
        string? currentInterfaceLanguage = null,
        CancellationToken cancellationToken = default)
    {
        var settings = await _vsCodeServerSettingsService.GetResolvedSettingsAsync(cancellationToken);
        // This check runs before the vault lookup, so while the feature is off even an unknown
        // vault id fails with the disabled code rather than NotFound.
        if (!settings.Enabled)
        {
            throw new BusinessException("PCode.VsCodeServer.Disabled", "VSCode Server is disabled.");
        }

        var vault = await RequireVaultAsync(id, cancellationToken);
        // A relative path that names a file opens the folder that contains it.
        var launchDirectory = ResolveLaunchDirectory(vault, relativePath);
        var runtime = await _vsCodeServerManager.BuildLaunchContextAsync(
            settings,
            new CodeServerLaunchTarget(DefaultVaultType, launchDirectory),
            cancellationToken);
        var runtimeSnapshot = await _vsCodeServerManager.GetRuntimeSnapshotAsync(cancellationToken);
        var runtimeDescriptor = _vsCodeServerManager.Describe(settings);
        // The settings service combines the configured language with the caller's current
        // interface language.
        var effectiveLanguage = _vsCodeServerSettingsService.ResolveLaunchLanguage(settings.Language, currentInterfaceLanguage);

        // The URL is built for the resolved folder. The token, instance id and expiry come
        // straight from the launch context.
        return new VsCodeServerLaunchResponseDto
        {
            LaunchUrl = _vsCodeServerManager.BuildFolderLaunchUrl(runtime, launchDirectory, effectiveLanguage),
            ConnectionToken = runtime.ConnectionToken,
            OpenMode = DefaultVaultType,
            Runtime = VsCodeServerSettingsService.MapRuntime(runtimeSnapshot, runtimeDescriptor),
            InstanceId = runtime.InstanceId,
            ExpiresAtUtc = runtime.ExpiresAtUtc
        };
    }

    /// <summary>
    /// Finds a vault by trimmed id. The system-managed service is asked first and a non-null result
    /// from it is used. Otherwise the general lookup is used, and a miss throws NotFound. Listing,
    /// preview and launch all go through here.
    /// </summary>
    private async Task<VaultRegistryEntry> RequireVaultAsync(string id, CancellationToken cancellationToken)
    {
        var normalizedId = NormalizeRequiredText(id, VaultIdRequiredCode, "Vault id is required.");
        var systemManagedVault = await _systemManagedVaultService.EnsureSystemManagedVaultAsync(normalizedId, cancellationToken);
        if (systemManagedVault is not null)
        {
            return systemManagedVault;
        }

        var vault = await _vaultLookup.FindAsync(normalizedId, cancellationToken);
        if (vault == null)
        {
            throw new BusinessException(VaultNotFoundCode, $"Vault '{normalizedId}' was not found.");
        }

        return vault;
    }

    /// <summary>
    /// Picks the folder to open: the root when no path is given, the path itself when it is a
    /// directory, or the parent folder when it is a file. Unlike listing, a missing root throws
    /// LaunchRootMissing here instead of returning a status.
    /// </summary>
    private static string ResolveLaunchDirectory(VaultRegistryEntry vault, string? relativePath)
    {
        var basePath = Path.GetFullPath(vault.PhysicalPath);
        if (!Directory.Exists(basePath))
        {
            throw new BusinessException(VaultLaunchRootMissingCode, $"Vault root '{basePath}' is unavailable.");
        }

        var normalizedRelativePath = NormalizeOptionalRelativePath(relativePath);
        if (string.IsNullOrEmpty(normalizedRelativePath))
        {
            return basePath;
        }

        var fullPath = ResolveFilePath(basePath, normalizedRelativePath);
        if (Directory.Exists(fullPath))
        {
            return fullPath;
        }

        if (File.Exists(fullPath))
        {
            // GetDirectoryName returns null for a root path; the fallback then opens the vault
            // root.
            return Path.GetDirectoryName(fullPath) ?? basePath;
        }

        throw new BusinessException(
            VaultLaunchPathNotFoundCode,
            $"Vault path '{normalizedRelativePath}' was not found in vault '{vault.Id}'.");
    }

    /// <summary>
    /// Converts a registry entry into the API shape. The stored type is normalized again, so a
    /// stored 'CodeRef' is returned as 'coderef'. Null diagnostics become an empty list.
    /// </summary>
    private static VaultItemDto MapVaultItem(
        VaultRegistryEntry entry,
        IReadOnlyCollection<VaultBootstrapDiagnosticDto>? bootstrapDiagnostics = null)
    {
        return new VaultItemDto
        {
            Id = entry.Id,
            Name = entry.Name,
            Type = NormalizeVaultType(entry.Type),
            PhysicalPath = entry.PhysicalPath,
            GitUrl = entry.GitUrl,
            CreatedAtUtc = entry.CreatedAtUtc,
            UpdatedAtUtc = entry.UpdatedAtUtc,
            BootstrapDiagnostics = bootstrapDiagnostics?.ToList() ?? []
        };
    }

    /// <summary>
    /// Null, empty or whitespace becomes folder. coderef and obsidian are matched
    /// case-insensitively and returned in lower case. Any other value is kept trimmed but with its
    /// casing, so ' Notes ' becomes 'Notes'.
    /// </summary>
    private static string NormalizeVaultType(string? value)
    {
        var normalized = value?.Trim() ?? string.Empty;
        if (string.IsNullOrWhiteSpace(normalized))
        {
            return DefaultVaultType;
        }

        if (string.Equals(normalized, CodeRefVaultType, StringComparison.OrdinalIgnoreCase))
        {
            return CodeRefVaultType;
        }

        if (string.Equals(normalized, ObsidianVaultType, StringComparison.OrdinalIgnoreCase))
        {
            return ObsidianVaultType;
        }

        return normalized;
    }

    /// <summary>
    /// A blank URL becomes null and is allowed for every type. A non-blank URL is accepted only for
    /// coderef or obsidian, and only if it passes IsSupportedGitRemoteUrl. The trimmed URL is the
    /// one that is cloned and stored.
    /// </summary>
    private static string? NormalizeOptionalGitUrl(string? gitUrl, string normalizedType)
    {
        var normalizedGitUrl = gitUrl?.Trim();
        if (string.IsNullOrWhiteSpace(normalizedGitUrl))
        {
            return null;
        }

        if (!SupportsGitBackedBootstrap(normalizedType))
        {
            throw new BusinessException(
                VaultGitUrlNotSupportedCode,
                "A Git URL can only be supplied for a CodeRef or Obsidian vault.");
        }

        if (!IsSupportedGitRemoteUrl(normalizedGitUrl))
        {
            throw new BusinessException(
                VaultGitUrlInvalidCode,
                $"The Git URL '{normalizedGitUrl}' is not a supported repository remote.");
        }

        return normalizedGitUrl;
    }

    /// <summary>
    /// Trims the value and rejects null, empty or whitespace with the given code and message.
    /// Callers use the returned, trimmed value from then on.
    /// </summary>
    private static string NormalizeRequiredText(string? value, string errorCode, string message)
    {
        var normalized = value?.Trim() ?? string.Empty;
        if (string.IsNullOrWhiteSpace(normalized))
        {
            throw new BusinessException(errorCode, message);
        }

        return normalized;
    }

    /// <summary>
    /// Returns an absolute path from Path.GetFullPath. Relative input is resolved against the
    /// process working directory, so 'vaults/a' with working directory /srv gives /srv/vaults/a. An
    /// existing file is always rejected. A missing directory is accepted only when allowCreate is
    /// true, and it is not created here.
    /// </summary>
    private static string NormalizeRequiredDirectoryPath(string? physicalPath, bool allowCreate = false)
    {
        var normalizedPhysicalPath = NormalizeRequiredText(
            physicalPath,
            VaultPathRequiredCode,
            "Vault physical path is required.");
        var fullPath = Path.GetFullPath(normalizedPhysicalPath);

        if (File.Exists(fullPath))
        {
            throw new BusinessException(VaultPhysicalPathInvalidCode, "Vault physical path must point to a directory.");
        }

        if (!Directory.Exists(fullPath))
        {
            if (!allowCreate)
            {
                throw new BusinessException(VaultPhysicalPathInvalidCode, "Vault physical path must point to an existing directory.");
            }
        }

        return fullPath;
    }

    /// <summary>
    /// Recursively removes the vault's directory and returns a status string for DeleteAsync:
    /// deleted on success, missing-path when nothing is there. A file at the path, an invalid or
    /// root path, or an IO or access failure throws, which stops DeleteAsync before the registry
    /// entry is removed.
    /// </summary>
    private string DeleteLocalFiles(VaultRegistryEntry vault)
    {
        var fullPath = NormalizeDeleteTargetPath(vault.PhysicalPath);
        if (File.Exists(fullPath))
        {
            throw new BusinessException(
                VaultPhysicalPathInvalidCode,
                $"Vault local cleanup target '{fullPath}' must point to a directory.");
        }

        if (!Directory.Exists(fullPath))
        {
            return LocalFilesMissingPathStatus;
        }

        try
        {
            // Recursive delete. A failure partway through can leave part of the tree already
            // removed when the exception is turned into LocalCleanupFailed.
            Directory.Delete(fullPath, true);
            return LocalFilesDeletedStatus;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            _logger.LogWarning(
                ex,
                "Failed to delete local files for vault '{VaultId}' at '{PhysicalPath}'.",
                vault.Id,
                fullPath);

            throw new BusinessException(
                VaultLocalCleanupFailedCode,
                $"Failed to delete local files for vault '{vault.Id}' at '{fullPath}'.");
        }
    }

    /// <summary>
    /// Produces the absolute directory to delete and refuses a filesystem root. Path-format
    /// exceptions from GetFullPath become PhysicalPathInvalid, and the message shows the path as
    /// stored.
    /// </summary>
    private static string NormalizeDeleteTargetPath(string? physicalPath)
    {
        var normalizedPhysicalPath = NormalizeRequiredText(
            physicalPath,
            VaultPathRequiredCode,
            "Vault physical path is required.");
        string fullPath;

        try
        {
            fullPath = Path.GetFullPath(normalizedPhysicalPath);
        }
        catch (Exception ex) when (ex is ArgumentException or NotSupportedException or PathTooLongException)
        {
            throw new BusinessException(
                VaultPhysicalPathInvalidCode,
                $"Vault local cleanup target '{physicalPath}' is invalid.");
        }

        // Trailing separators are trimmed from both sides before comparing. On Unix, '/' trims to
        // an empty string on both sides and is refused. On Windows, 'C:\' and 'c:\' match through
        // the case-insensitive comparison. Only the root itself is refused; a path such as '/home'
        // passes this check.
        var rootPath = Path.GetPathRoot(fullPath);
        if (!string.IsNullOrWhiteSpace(rootPath))
        {
            var normalizedRootPath = rootPath.TrimEnd(
                Path.DirectorySeparatorChar,
                Path.AltDirectorySeparatorChar);
            var normalizedFullPath = fullPath.TrimEnd(
                Path.DirectorySeparatorChar,
                Path.AltDirectorySeparatorChar);

            if (string.Equals(normalizedFullPath, normalizedRootPath, PathComparison))
            {
                throw new BusinessException(
                    VaultPhysicalPathInvalidCode,
                    $"Vault local cleanup target '{fullPath}' cannot be a filesystem root.");
            }
        }

        return fullPath;
    }

    /// <summary>
    /// Types reserved for system-managed and project-scoped entries cannot be set through create or
    /// update. Whether a type is reserved is decided by the two constants classes.
    /// </summary>
    private static void RejectIfReservedVaultType(string? type)
    {
        if (SystemManagedVaultConstants.IsSystemManagedType(type))
        {
            throw new BusinessException(
                VaultReservedTypeCode,
                "Vault type 'system-managed' is reserved for system-managed entries.");
        }

        if (ProjectScopedVaultConstants.IsProjectScopedType(type))
        {
            throw new BusinessException(
                VaultReservedTypeCode,
                "Vault type 'project-scoped' is reserved for project-scoped entries.");
        }
    }

    /// <summary>
    /// Blocks update and delete of ids owned by the system-managed service or by a project. The
    /// error message echoes the trimmed id.
    /// </summary>
    private void ThrowIfReservedVaultMutation(string? id)
    {
        if (_systemManagedVaultService.IsSystemManagedVaultId(id))
        {
            throw new BusinessException(
                VaultReservedMutationCode,
                $"Vault '{id?.Trim()}' is system-managed and cannot be modified manually.");
        }

        if (ProjectScopedVaultConstants.IsProjectScopedVaultId(id))
        {
            throw new BusinessException(
                VaultReservedMutationCode,
                $"Vault '{id?.Trim()}' belongs to a project and cannot be modified manually.");
        }
    }

    /// <summary>
    /// Validates a caller-supplied vault path. It is required and is switched to the platform
    /// separator. It must not be rooted and must contain no '..' segment once split with empty
    /// entries removed and each segment trimmed. So 'docs/ .. /x' is rejected, while 'docs/..x' is
    /// an ordinary name and passes. The returned string keeps its original spacing; only separators
    /// change.
    /// </summary>
    private static string NormalizeRelativePath(string? relativePath)
    {
        var normalized = NormalizeRequiredText(relativePath, VaultRelativePathRequiredCode, "Vault file path is required.")
            .Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);

        // On Windows this also rejects a path that starts with a separator and drive-relative
        // forms such as 'C:x'.
        if (Path.IsPathRooted(normalized))
        {
            throw new BusinessException(
                VaultRelativePathTraversalCode,
                "Vault file paths must stay relative to the vault root.");
        }

        var segments = normalized.Split(Path.DirectorySeparatorChar, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        if (segments.Any(segment => segment == ".."))
        {
            throw new BusinessException(
                VaultRelativePathTraversalCode,
                "Vault file paths must not contain traversal segments.");
        }

        return normalized;
    }

    /// <summary>
    /// Blank input means the vault root and returns an empty string instead of throwing.
    /// </summary>
    private static string NormalizeOptionalRelativePath(string? relativePath)
    {
        if (string.IsNullOrWhiteSpace(relativePath))
        {
            return string.Empty;
        }

        return NormalizeRelativePath(relativePath);
    }

    /// <summary>
    /// Joins the root and the relative path, normalizes the result with GetFullPath, and requires
    /// it to start with the root plus a trailing separator. The separator prevents a sibling such
    /// as '/data/v2' from matching root '/data/v'. Because the prefix ends with a separator, the
    /// root itself never passes: '.' resolves to '/data/v' and throws. The comparison ignores case
    /// on every platform.
    /// </summary>
    private static string ResolveFilePath(string vaultPhysicalPath, string relativePath)
    {
        var basePath = EnsureTrailingSeparator(Path.GetFullPath(vaultPhysicalPath));
        var fullPath = Path.GetFullPath(Path.Combine(basePath, relativePath));

        if (!fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
        {
            throw new BusinessException(
                VaultRelativePathTraversalCode,
                "Vault file paths must stay inside the registered vault root.");
        }

        return fullPath;
    }

    /// <summary>
    /// Adds the platform separator unless the path already ends with either separator: '/data/v'
    /// becomes '/data/v/', while 'C:\' is left as is.
    /// </summary>
    private static string EnsureTrailingSeparator(string path)
    {
        return path.EndsWith(Path.DirectorySeparatorChar) || path.EndsWith(Path.AltDirectorySeparatorChar)
            ? path
            : $"{path}{Path.DirectorySeparatorChar}";
    }

    /// <summary>
    /// Gives the path relative to the vault root with every backslash turned into a forward slash,
    /// the form used in the response objects on every platform.
    /// </summary>
    private static string ToVaultRelativePath(string rootPath, string fullPath)
    {
        return Path.GetRelativePath(rootPath, fullPath).Replace('\\', '/');
    }

    private static string AppendQueryString(string baseUrl, IReadOnlyDictionary<string, string> parameters)
    {
        var query = string.Join("&", parameters
            .Where(pair => !string.IsNullOrWhiteSpace(pair.Value))
            .Select(pair => $"{Uri.EscapeDataString(pair.Key)}={Uri.EscapeDataString(pair.Value)}"));

        if (string.IsNullOrWhiteSpace(query))
        {
            return baseUrl;
        }

        return baseUrl.Contains('?', StringComparison.Ordinal)
            ? $"{baseUrl}&{query}"
            : $"{baseUrl}?{query}";
    }

    /// <summary>
    /// A file with no extension, such as 'Makefile', is not previewable. Otherwise this is a
    /// case-insensitive set lookup, so '.MD' qualifies.
    /// </summary>
    private static bool IsTextPreviewSupported(string? extension)
    {
        if (string.IsNullOrWhiteSpace(extension))
        {
            return false;
        }

        return SupportedTextExtensions.Contains(extension);
    }

    /// <summary>
    /// Prepares a coderef vault before it is saved. If a URL is given, it first clones the remote
    /// into the path. It then lays down the standard structure and finally adds warnings for
    /// declared submodules under repos/. The diagnostics list is filled by the structure and
    /// validation steps and returned to the caller.
    /// </summary>
    private async Task<List<VaultBootstrapDiagnosticDto>> EnsureCodeRefBootstrapAsync(
        string vaultName,
        string physicalPath,
        string? gitUrl,
        CancellationToken cancellationToken)
    {
        var diagnostics = new List<VaultBootstrapDiagnosticDto>();

        if (!string.IsNullOrWhiteSpace(gitUrl))
        {
            // A failed clone throws CodeRefCloneFailed, using the Git service's message when it
            // has one, before any structure is written.
            var cloneResult = await _gitService.EnsureClonedAsync(gitUrl, physicalPath);
            if (!cloneResult.Success)
            {
                throw new BusinessException(VaultCodeRefCloneFailedCode, cloneResult.ErrorMessage ?? $"Failed to prepare the repository at '{physicalPath}'.");
            }
        }

        await EnsureCodeRefStructureAsync(vaultName, physicalPath, diagnostics, cancellationToken);
        await AppendCodeRefValidationDiagnosticsAsync(physicalPath, diagnostics, cancellationToken);

        return diagnostics;
    }

    /// <summary>
    /// Uses the same clone step and the same CodeRefCloneFailed code as the coderef path, then
    /// ensures the .obsidian folder and its app config.
    /// </summary>
    private async Task EnsureObsidianBootstrapAsync(
        string physicalPath,
        string? gitUrl,
        CancellationToken cancellationToken)
    {
        if (!string.IsNullOrWhiteSpace(gitUrl))
        {
            var cloneResult = await _gitService.EnsureClonedAsync(gitUrl, physicalPath);
            if (!cloneResult.Success)
            {
                throw new BusinessException(VaultCodeRefCloneFailedCode, cloneResult.ErrorMessage ?? $"Failed to prepare the repository at '{physicalPath}'.");
            }
        }

        await EnsureObsidianStructureAsync(physicalPath, cancellationToken);
    }

    /// <summary>
    /// Creates the root, docs and repos folders; creating a folder that already exists does
    /// nothing. Writes AGENTS.md only if it is absent, and adds an info diagnostic when it does.
    /// Then writes index.yaml, merged with the existing file or created fresh. BusinessExceptions,
    /// such as an invalid index, pass through unchanged. IO and access errors are logged and
    /// rethrown as PhysicalPathInvalid, with the path attached as exception data.
    /// </summary>
    private async Task EnsureCodeRefStructureAsync(
        string vaultName,
        string physicalPath,
        ICollection<VaultBootstrapDiagnosticDto> diagnostics,
        CancellationToken cancellationToken)
    {
        try
        {
            Directory.CreateDirectory(physicalPath);

            var docsPath = Path.Combine(physicalPath, CodeRefDocsDirectoryName);
            var reposPath = Path.Combine(physicalPath, CodeRefReposDirectoryName);
            Directory.CreateDirectory(docsPath);
            Directory.CreateDirectory(reposPath);

            if (await EnsureCodeRefAgentsDocumentAsync(physicalPath, cancellationToken))
            {
                diagnostics.Add(CreateBootstrapDiagnostic(
                    "info",
                    "coderef-agents-created",
                    $"Created the vault guide '{CodeRefAgentsFileName}'.",
                    CodeRefAgentsFileName));
            }

            var indexPath = Path.Combine(physicalPath, CodeRefIndexFileName);
            // An existing index keeps its non-canonical keys, but its canonical keys are replaced.
            // The file is then rewritten from the parsed nodes, so its layout can change.
            if (File.Exists(indexPath))
            {
                var mergedDocument = await ReadAndMergeCodeRefIndexDocumentAsync(indexPath, vaultName, cancellationToken);
                await WriteCodeRefIndexDocumentAsync(indexPath, mergedDocument, cancellationToken);
            }
            else
            {
                var document = CreateCodeRefIndexDocument(vaultName);
                await WriteCodeRefIndexDocumentAsync(indexPath, document, cancellationToken);
            }
        }
        catch (BusinessException)
        {
            throw;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            _logger.LogWarning(ex, "Failed to bootstrap CodeRef vault structure at '{PhysicalPath}'.", physicalPath);
            throw new BusinessException(VaultPhysicalPathInvalidCode)
                .WithData(nameof(physicalPath), physicalPath);
        }
    }

    /// <summary>
    /// Creates the vault root and the .obsidian folder, then checks or seeds app.json. IO and
    /// access failures become PhysicalPathInvalid with a message naming the path. The
    /// invalid-config BusinessException passes through unchanged.
    /// </summary>
    private async Task EnsureObsidianStructureAsync(
        string physicalPath,
        CancellationToken cancellationToken)
    {
        try
        {
            Directory.CreateDirectory(physicalPath);

            var obsidianPath = Path.Combine(physicalPath, ObsidianConfigDirectoryName);
            Directory.CreateDirectory(obsidianPath);

            await EnsureObsidianAppConfigAsync(obsidianPath, cancellationToken);
        }
        catch (BusinessException)
        {
            throw;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            _logger.LogWarning(ex, "Failed to bootstrap Obsidian vault structure at '{PhysicalPath}'.", physicalPath);
            throw new BusinessException(
                VaultPhysicalPathInvalidCode,
                $"Vault physical path '{physicalPath}' could not be initialized for an Obsidian vault.");
        }
    }

    /// <summary>
    /// The match ignores case, so this works on raw as well as normalized type strings.
    /// </summary>
    private static bool IsCodeRefVaultType(string? type)
    {
        return string.Equals(type, CodeRefVaultType, StringComparison.OrdinalIgnoreCase);
    }

    private static bool IsObsidianVaultType(string? type)
    {
        return string.Equals(type, ObsidianVaultType, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// The two types that have a bootstrap step. The same two may take a Git URL, and through
    /// ShouldAllowDirectoryCreation they may also name a directory that does not exist yet.
    /// </summary>
    private static bool SupportsGitBackedBootstrap(string? type)
    {
        return IsCodeRefVaultType(type) || IsObsidianVaultType(type);
    }

    private static bool ShouldAllowDirectoryCreation(string? type)
    {
        return SupportsGitBackedBootstrap(type);
    }

    /// <summary>
    /// The severities used in this file are 'info' and 'warning'. relativePath is either a
    /// forward-slash path or a bare file name.
    /// </summary>
    private static VaultBootstrapDiagnosticDto CreateBootstrapDiagnostic(
        string severity,
        string code,
        string message,
        string? relativePath = null)
    {
        return new VaultBootstrapDiagnosticDto
        {
            Severity = severity,
            Code = code,
            Message = message,
            RelativePath = relativePath
        };
    }

    /// <summary>
    /// A folder named app.json counts as an invalid config. If the file is missing, '{}' is
    /// written. If it exists, it is read and must parse strictly, with no comments and no trailing
    /// commas, as a JSON object; otherwise ObsidianAppConfigInvalid is thrown. An existing valid
    /// file is never modified.
    /// </summary>
    private static async Task EnsureObsidianAppConfigAsync(string obsidianDirectoryPath, CancellationToken cancellationToken)
    {
        var appConfigPath = Path.Combine(obsidianDirectoryPath, ObsidianAppConfigFileName);
        if (Directory.Exists(appConfigPath))
        {
            throw CreateInvalidObsidianAppConfigException(appConfigPath);
        }

        if (!File.Exists(appConfigPath))
        {
            await File.WriteAllTextAsync(appConfigPath, MinimalObsidianAppConfig, Utf8NoBom, cancellationToken);
            return;
        }

        var originalContent = await File.ReadAllTextAsync(appConfigPath, cancellationToken);

        try
        {
            using var document = JsonDocument.Parse(
                originalContent,
                new JsonDocumentOptions
                {
                    AllowTrailingCommas = false,
                    CommentHandling = JsonCommentHandling.Disallow
                });

            // Valid JSON that is not an object, such as '[]' or '1', is rejected as well.
            if (document.RootElement.ValueKind != JsonValueKind.Object)
            {
                throw CreateInvalidObsidianAppConfigException(appConfigPath);
            }
        }
        catch (JsonException)
        {
            // Every parse error is reported with the same message; the parser's details are not
            // included.
            throw CreateInvalidObsidianAppConfigException(appConfigPath);
        }
    }

    /// <summary>
    /// Parses index.yaml and merges it with the canonical fields. Only the first YAML document is
    /// used. A stream with no documents, or a first document whose root is a sequence or scalar,
    /// fails with CodeRefIndexInvalid. YAML syntax errors are converted by
    /// CreateInvalidCodeRefIndexException.
    /// </summary>
    private static async Task<YamlMappingNode> ReadAndMergeCodeRefIndexDocumentAsync(
        string indexPath,
        string vaultName,
        CancellationToken cancellationToken)
    {
        try
        {
            using var reader = new StringReader(await File.ReadAllTextAsync(indexPath, cancellationToken));
            var yamlStream = new YamlStream();
            yamlStream.Load(reader);

            if (yamlStream.Documents.Count == 0 || yamlStream.Documents[0].RootNode is not YamlMappingNode mappingNode)
            {
                throw new BusinessException(
                    VaultCodeRefIndexInvalidCode,
                    $"CodeRef index file '{CodeRefIndexFileName}' must contain a YAML mapping document.");
            }

            return MergeCodeRefIndexDocument(mappingNode, vaultName);
        }
        catch (BusinessException)
        {
            throw;
        }
        catch (YamlException ex)
        {
            throw CreateInvalidCodeRefIndexException(indexPath, ex);
        }
    }

    /// <summary>
    /// Starts from a fresh canonical mapping and appends every existing entry whose key is not one
    /// of the five canonical names, compared ignoring case. For example, existing 'Title: Old' and
    /// 'owner: x' give the canonical keys, with title set to the vault name, followed by 'owner:
    /// x'; the old Title is dropped. Entries with non-scalar or blank keys are kept unchanged.
    /// </summary>
    private static YamlMappingNode MergeCodeRefIndexDocument(
        YamlMappingNode existingDocument,
        string vaultName)
    {
        var mergedDocument = CreateCodeRefIndexDocument(vaultName);

        foreach (var child in existingDocument.Children)
        {
            var keyName = TryGetScalarKeyName(child.Key, out var parsedKeyName)
                ? parsedKeyName
                : null;

            if (keyName is not null && IsCodeRefCanonicalKey(keyName))
            {
                continue;
            }

            mergedDocument.Add(child.Key, child.Value);
        }

        return mergedDocument;
    }

    /// <summary>
    /// The canonical keys are added in a fixed order, so they always come first in the written
    /// file. title is the vault name from the request.
    /// </summary>
    private static YamlMappingNode CreateCodeRefIndexDocument(string vaultName)
    {
        var document = new YamlMappingNode();
        document.Add("schemaVersion", new YamlScalarNode(CodeRefSchemaVersion));
        document.Add("type", new YamlScalarNode(CodeRefVaultType));
        document.Add("title", new YamlScalarNode(vaultName));
        document.Add("docsRoot", new YamlScalarNode(CodeRefDocsDirectoryName));
        document.Add("reposRoot", new YamlScalarNode(CodeRefReposDirectoryName));
        return document;
    }

    /// <summary>
    /// Returns true only when it writes a new guide; an existing file is left untouched. A
    /// directory with that name throws IOException, which EnsureCodeRefStructureAsync turns into
    /// PhysicalPathInvalid.
    /// </summary>
    private static async Task<bool> EnsureCodeRefAgentsDocumentAsync(string physicalPath, CancellationToken cancellationToken)
    {
        var agentsPath = Path.Combine(physicalPath, CodeRefAgentsFileName);
        if (File.Exists(agentsPath))
        {
            return false;
        }

        if (Directory.Exists(agentsPath))
        {
            throw new IOException($"CodeRef agents path '{agentsPath}' must be a file.");
        }

        var content = BuildCodeRefAgentsContent();
        await File.WriteAllTextAsync(agentsPath, content, Utf8NoBom, cancellationToken);
        return true;
    }

    /// <summary>
    /// Raw string literal: indentation up to the closing quotes is stripped, and a platform newline
    /// is appended so the file ends with one. Its list of index fields matches
    /// CreateCodeRefIndexDocument and IsCodeRefCanonicalKey.
    /// </summary>
    private static string BuildCodeRefAgentsContent()
    {
        return $"""
        # CodeRef Vault Guide

        This vault follows the standard CodeRef root layout.

        - `docs/` stores research notes, explanations, and walkthroughs.
        - `repos/` stores Git submodules that point to source repositories or samples.
        - `index.yaml` is the canonical metadata entry for this vault root.

        Repositories under `repos/` should be maintained through Git submodules rather than copied directly into the vault root.

        The canonical `index.yaml` fields are:

        - `schemaVersion`
        - `type`
        - `title`
        - `docsRoot`
        - `reposRoot`

        Keep this structure stable so assistants and tools can understand the vault quickly.
        """
        + Environment.NewLine;
    }

    /// <summary>
    /// Runs only when .gitmodules exists at the vault root. For each declared path under repos/, a
    /// missing directory adds coderef-submodule-missing and an empty one adds
    /// coderef-submodule-uninitialized. Both are warnings and do not stop the save.
    /// </summary>
    private async Task AppendCodeRefValidationDiagnosticsAsync(
        string physicalPath,
        ICollection<VaultBootstrapDiagnosticDto> diagnostics,
        CancellationToken cancellationToken)
    {
        var gitmodulesPath = Path.Combine(physicalPath, ".gitmodules");
        if (!File.Exists(gitmodulesPath))
        {
            return;
        }

        var submodulePaths = await ReadDeclaredSubmodulePathsAsync(gitmodulesPath, cancellationToken);
        foreach (var relativePath in submodulePaths)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // ResolveFilePath throws RelativePathTraversal when a declared path leaves the root,
            // such as 'repos/../../x', and that exception aborts the create or update.
            var fullPath = ResolveFilePath(physicalPath, relativePath);
            var normalizedRelativePath = relativePath.Replace('\\', '/');

            if (!Directory.Exists(fullPath))
            {
                diagnostics.Add(CreateBootstrapDiagnostic(
                    "warning",
                    "coderef-submodule-missing",
                    $"The Git submodule worktree '{normalizedRelativePath}' is missing. Repositories under '{CodeRefReposDirectoryName}/' are maintained via Git submodules and may need initialization.",
                    normalizedRelativePath));
                continue;
            }

            // Any() stops at the first entry, so a populated worktree is not scanned in full.
            if (!Directory.EnumerateFileSystemEntries(fullPath).Any())
            {
                diagnostics.Add(CreateBootstrapDiagnostic(
                    "warning",
                    "coderef-submodule-uninitialized",
                    $"The Git submodule worktree '{normalizedRelativePath}' appears uninitialized. Repositories under '{CodeRefReposDirectoryName}/' are maintained via Git submodules and may need 'git submodule update --init'.",
                    normalizedRelativePath));
            }
        }
    }

    /// <summary>
    /// A line scanner for .gitmodules that ignores section headers and comment lines. It keeps the
    /// value of any line starting with 'path' that has text after '='. For example, 'path =
    /// repos/lib' yields 'repos/lib' with platform separators, and 'path = docs/x' is dropped
    /// because it is outside repos/.
    /// </summary>
    private static async Task<IReadOnlyList<string>> ReadDeclaredSubmodulePathsAsync(
        string gitmodulesPath,
        CancellationToken cancellationToken)
    {
        var content = await File.ReadAllTextAsync(gitmodulesPath, cancellationToken);
        var results = new List<string>();

        using var reader = new StringReader(content);
        while (reader.ReadLine() is { } line)
        {
            var trimmed = line.Trim();
            if (string.IsNullOrWhiteSpace(trimmed) ||
                trimmed.StartsWith('#') ||
                trimmed.StartsWith(';'))
            {
                continue;
            }

            if (!trimmed.StartsWith("path", StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            var separatorIndex = trimmed.IndexOf('=');
            // A line with no '=' is skipped, and so is one that ends with '='.
            if (separatorIndex < 0 || separatorIndex == trimmed.Length - 1)
            {
                continue;
            }

            var value = trimmed[(separatorIndex + 1)..].Trim();
            if (string.IsNullOrWhiteSpace(value))
            {
                continue;
            }

            var normalizedValue = value.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
            // The prefix test uses PathComparison, so on Windows 'Repos\lib' is kept.
            if (!normalizedValue.StartsWith($"{CodeRefReposDirectoryName}{Path.DirectorySeparatorChar}", PathComparison))
            {
                continue;
            }

            results.Add(normalizedValue);
        }

        // Duplicates are removed using the same case rule as PathComparison.
        return results.Distinct(PathComparison == StringComparison.OrdinalIgnoreCase
            ? StringComparer.OrdinalIgnoreCase
            : StringComparer.Ordinal)
            .ToList();
    }

    /// <summary>
    /// Serializes the mapping as a single YAML document with no anchors, so every node is written
    /// out in full. Trailing whitespace is trimmed and one platform newline is added. The result
    /// overwrites the file as UTF-8 without a byte order mark.
    /// </summary>
    private static async Task WriteCodeRefIndexDocumentAsync(
        string indexPath,
        YamlMappingNode document,
        CancellationToken cancellationToken)
    {
        var yamlStream = new YamlStream(new YamlDocument(document));
        await using var writer = new StringWriter();
        yamlStream.Save(writer, assignAnchors: false);

        var content = writer.ToString().TrimEnd() + Environment.NewLine;
        await File.WriteAllTextAsync(indexPath, content, Utf8NoBom, cancellationToken);
    }

    /// <summary>
    /// Only scalar keys with non-blank text count as names. Any other key makes the merge keep that
    /// entry.
    /// </summary>
    private static bool TryGetScalarKeyName(YamlNode keyNode, out string keyName)
    {
        if (keyNode is YamlScalarNode scalarNode && !string.IsNullOrWhiteSpace(scalarNode.Value))
        {
            keyName = scalarNode.Value;
            return true;
        }

        keyName = string.Empty;
        return false;
    }

    /// <summary>
    /// The comparison ignores case, so a 'SchemaVersion' or 'TYPE' key in an existing index is
    /// replaced by the canonical key instead of being kept beside it.
    /// </summary>
    private static bool IsCodeRefCanonicalKey(string keyName)
    {
        return keyName.Equals("schemaVersion", StringComparison.OrdinalIgnoreCase) ||
               keyName.Equals("type", StringComparison.OrdinalIgnoreCase) ||
               keyName.Equals("title", StringComparison.OrdinalIgnoreCase) ||
               keyName.Equals("docsRoot", StringComparison.OrdinalIgnoreCase) ||
               keyName.Equals("reposRoot", StringComparison.OrdinalIgnoreCase);
    }

    private static bool IsSupportedGitRemoteUrl(string value)
    {
        if (Uri.TryCreate(value, UriKind.Absolute, out var uri))
        {
            if (uri.Scheme.Equals(Uri.UriSchemeFile, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            return !string.IsNullOrWhiteSpace(uri.Host) &&
                   (uri.Scheme.Equals(Uri.UriSchemeHttp, StringComparison.OrdinalIgnoreCase) ||
                    uri.Scheme.Equals(Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase) ||
                    uri.Scheme.Equals("ssh", StringComparison.OrdinalIgnoreCase) ||
                    uri.Scheme.Equals("git", StringComparison.OrdinalIgnoreCase));
        }

        var atIndex = value.IndexOf('@');
        var colonIndex = value.IndexOf(':');
        return atIndex > 0 &&
               colonIndex > atIndex + 1 &&
               colonIndex < value.Length - 1 &&
               !value.Contains(' ');
    }

    /// <summary>
    /// Only the file name appears in the message; the YAML exception's details are not included.
    /// </summary>
    private static BusinessException CreateInvalidCodeRefIndexException(string indexPath, YamlException exception)
    {
        return new BusinessException(
            VaultCodeRefIndexInvalidCode,
            $"CodeRef index file '{Path.GetFileName(indexPath)}' contains invalid YAML and must be fixed before the vault can be saved.");
    }

    /// <summary>
    /// The same exception is used for a non-object root, a parse error and a folder named app.json,
    /// so all three report the same invalid-JSON message.
    /// </summary>
    private static BusinessException CreateInvalidObsidianAppConfigException(string appConfigPath)
    {
        return new BusinessException(
            VaultObsidianAppConfigInvalidCode,
            $"Obsidian app config '{Path.GetFileName(appConfigPath)}' contains invalid JSON and must be fixed before the vault can be saved.");
    }

    /// <summary>
    /// Builds the listing row for a file. If the file has gone since enumeration, the size falls
    /// back to 0 and the timestamp to the current time.
    /// </summary>
    private static VaultFileEntryDto CreateFileEntry(string vaultPhysicalPath, string fullPath)
    {
        var fileInfo = new FileInfo(fullPath);
        return new VaultFileEntryDto
        {
            RelativePath = ToVaultRelativePath(vaultPhysicalPath, fullPath),
            FileName = fileInfo.Name,
            IsDirectory = false,
            Extension = fileInfo.Extension ?? string.Empty,
            SizeBytes = fileInfo.Exists ? fileInfo.Length : 0,
            LastModifiedUtc = fileInfo.Exists ? fileInfo.LastWriteTimeUtc : DateTimeOffset.UtcNow,
            PreviewSupported = IsTextPreviewSupported(fileInfo.Extension ?? string.Empty)
        };
    }

    /// <summary>
    /// Directories always report size 0 and are never previewable. The same current-time fallback
    /// applies when the folder has gone.
    /// </summary>
    private static VaultFileEntryDto CreateDirectoryEntry(string vaultPhysicalPath, string fullPath)
    {
        var directoryInfo = new DirectoryInfo(fullPath);
        return new VaultFileEntryDto
        {
            RelativePath = ToVaultRelativePath(vaultPhysicalPath, fullPath),
            FileName = directoryInfo.Name,
            IsDirectory = true,
            Extension = string.Empty,
            SizeBytes = 0,
            LastModifiedUtc = directoryInfo.Exists ? directoryInfo.LastWriteTimeUtc : DateTimeOffset.UtcNow,
            PreviewSupported = false
        };
    }

    /// <summary>
    /// Status and ErrorCode are both missing-path, and no items are returned.
    /// </summary>
    private static VaultFileListResponseDto CreateMissingPathFileListResponse(VaultRegistryEntry vault)
    {
        return new VaultFileListResponseDto
        {
            VaultId = vault.Id,
            VaultName = vault.Name,
            PhysicalPath = vault.PhysicalPath,
            Status = LocalFilesMissingPathStatus,
            ErrorCode = LocalFilesMissingPathStatus,
            Message = "The registered vault path no longer exists.",
            Items = [],
            TotalFileCount = 0
        };
    }

    /// <summary>
    /// FileName and Extension come only from the requested path string, which has not been
    /// validated. The size and content are left at their defaults.
    /// </summary>
    private static VaultFilePreviewResponseDto CreateMissingPathPreviewResponse(
        VaultRegistryEntry vault,
        string relativePath)
    {
        return new VaultFilePreviewResponseDto
        {
            VaultId = vault.Id,
            VaultName = vault.Name,
            PhysicalPath = vault.PhysicalPath,
            RelativePath = relativePath,
            FileName = Path.GetFileName(relativePath),
            Extension = Path.GetExtension(relativePath) ?? string.Empty,
            Status = LocalFilesMissingPathStatus,
            ErrorCode = LocalFilesMissingPathStatus,
            Message = "The registered vault path no longer exists.",
            PreviewSupported = false
        };
    }
}

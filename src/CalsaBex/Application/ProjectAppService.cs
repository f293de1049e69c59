/*
 * Serves project management requests. It stores project records and rejects duplicates by
 * comparing upper-cased full paths and trimmed, upper-cased names, then fills each returned DTO
 * with MonoSpecs data read from the project directory. Around that core it validates and scans
 * candidate directories, provisions a demo project from bundled content, and reads and writes a
 * repository's DESIGN.md under a file-version check. It also proxies an upstream design catalog
 * and caches preview images in the temp directory. Configured MonoSpecs repositories are cloned or
 * removed only after their paths are confined to the project root, one operation per project at a
 * time. Code-server launches resolve to a sub-path, a generated workspace file or the project
 * folder, and the repository gates and preview-cache cleanup state are static, so every instance
 * shares them.
 */
using Volo.Abp;
using Volo.Abp.Application.Services;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Uow;
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Configuration;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Application.Services;
using CalsaBex.ClaudeHelper.Services;
using CalsaBex.DomainServices;
using CalsaBex.Models;
using CalsaBex.Orleans;
using CalsaBex.SignalR;
using TallaTia.Libs.Git;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using System.Globalization;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Microsoft.Extensions.Options;
using Orleans;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace CalsaBex.Application;

/// <summary>
/// Project application service implementation using ABP's standard repository pattern
/// </summary>
[AutoConstructor]
public partial class ProjectAppService : ApplicationService, IProjectAppService
{
	// Effective repository writes are serialized per project/checkout. Worktree and
	//unrelated projects are intentionally outside this gate.
	private static readonly ConcurrentDictionary<Guid, SemaphoreSlim> MonoSpecsRepositoryOperationGates = new();
	/// <summary>
	/// Schemes accepted for cloning. The same set is checked against the parsed URL here and also
	/// handed to the git service, while the user-facing error text lists the schemes by hand, so
	/// all of these must change together.
	/// </summary>
	private static readonly IReadOnlyCollection<string> AllowedCloneProtocols = new[] { "https", "http", "ssh", "git" };
	/// <summary>
	/// Repository path comparisons ignore case only on Windows. Elsewhere '/p/Repo' and '/p/repo'
	/// count as different checkouts.
	/// </summary>
	private static readonly StringComparison PathComparison = OperatingSystem.IsWindows()
		? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;

	private readonly IProjectRepository _projectRepository;
	private readonly IGitService _gitService;
	private readonly IConfiguration _configuration;
	private readonly IMessageService _messageService;
	private readonly ISessionRepository _sessionRepository;
	private readonly IMonoSpecsService _monoSpecsService;
		private readonly IProjectStandardWordsStore _projectStandardWordsStore;
		private readonly IHttpClientFactory _httpClientFactory;
		private readonly VsCodeServerManager _vsCodeServerManager;
		private readonly VsCodeServerSettingsService _vsCodeServerSettingsService;
		private readonly IGrainFactory _grainFactory;
		private readonly IProjectTextFileService _projectTextFileService;
		private readonly IProjectPromptLibraryService _projectPromptLibraryService;
		private readonly IProjectPromptManagementService _projectPromptManagementService;
		private readonly IOptions<DemoProjectOptions> _demoProjectOptions;
	private const string DemoProjectName = "MonoSpecs Demo";
	private const string DemoProjectDescription = "Official TallaTia demo project";
	/// <summary>
	/// When this file exists inside the demo directory, the directory counts as already prepared.
	/// If it is absent while other content is present, provisioning is blocked.
	/// </summary>
	private const string DemoProjectMarkerRelativePath = ".tallatia/monospecs.yaml";
	/// <summary>
	/// Read from configuration on each access, with the built-in index address as the fallback.
	/// Relative catalog and entry URLs are resolved against it using standard Uri rules.
	/// </summary>
	private Uri DesignSiteBaseUri => new(_configuration["DesignSite:IndexBaseUrl"] ?? "https://index.tallatia.com/", UriKind.Absolute);
	/// <summary>
	/// With a base path ending in '/', 'design.json' is appended to it. Without the slash, standard
	/// relative resolution replaces the last path segment instead.
	/// </summary>
	private Uri DesignSiteCatalogUri => new(DesignSiteBaseUri, "design.json");
	/// <summary>
	/// Web defaults give camelCase property names to the preview metadata files that this class
	/// writes and later reads back.
	/// </summary>
	private static readonly JsonSerializerOptions DesignSiteJsonOptions = new(JsonSerializerDefaults.Web)
	{
		PropertyNameCaseInsensitive = true,
	};
	/// <summary>
	/// Allows 1 to 128 characters: a leading letter or digit, then letters, digits, dots,
	/// underscores or hyphens. No separator is allowed, so a slug can never become a multi-segment
	/// path.
	/// </summary>
	private static readonly Regex SafeDesignSiteSlugRegex = new("^[A-Za-z0-9](?:[A-Za-z0-9._-]{0,127})$", RegexOptions.Compiled);
	/// <summary>
	/// Applied to each upstream request through a linked token. Expiry surfaces as an
	/// UpstreamTimeout business error, while the caller's own cancellation propagates unchanged.
	/// </summary>
	private static readonly TimeSpan DesignSiteProxyTimeout = TimeSpan.FromSeconds(8);
	/// <summary>
	/// Cached previews older than this are ignored on read and deleted by the cleanup sweep.
	/// </summary>
	private static readonly TimeSpan PreviewCacheTtl = TimeSpan.FromHours(24);
	/// <summary>
	/// Minimum gap between two cleanup sweeps of the shared preview cache directory.
	/// </summary>
	private static readonly TimeSpan PreviewCleanupInterval = TimeSpan.FromMinutes(30);
	/// <summary>
	/// Held by at most one sweep at a time. Other callers skip cleanup rather than wait for it.
	/// </summary>
	private static readonly SemaphoreSlim PreviewCacheCleanupSemaphore = new(1, 1);
	/// <summary>
	/// Starts at MinValue so the first preview request triggers a sweep. It is updated only after a
	/// sweep completes.
	/// </summary>
	private static DateTimeOffset _lastPreviewCacheCleanupUtc = DateTimeOffset.MinValue;
	internal const string DesignMdFileName = "DESIGN.md";
	private const string DesignSiteProxyClientName = "ProjectDesignSiteProxy";
	/// <summary>
	/// Upper bound on kept preview entries once expired ones are removed. Any surplus is trimmed
	/// oldest first.
	/// </summary>
	private const int PreviewCacheMaxFiles = 160;

	/// <summary>
	/// Gets a project by identifier
	/// </summary>
	private async Task<DomainServices.Project> RequireProjectAsync(Guid id)
	{
		var projectId = ProjectId.From(id);
		var project = await _projectRepository.FindAsync(projectId);
		// A missing id becomes the PCode.Project.NotFound business error, logged at warning level.
		// The project-scoped operations below call this before reading or writing any file.
		if (project == null)
		{
			throw new BusinessException(
				"PCode.Project.NotFound",
				$"Project '{id}' was not found.",
				logLevel: LogLevel.Warning);
		}

		return project;
	}

	/// <summary>
	/// Gets a project by identifier
	/// </summary>
	public async Task<ProjectDto> GetAsync(Guid id)
	{
		var projectId = ProjectId.From(id);
		// Uses the repository's GetAsync directly rather than RequireProjectAsync, so a missing id
		// is reported however that call reports it, not as PCode.Project.NotFound.
		var project = await _projectRepository.GetAsync(projectId);
		var dto = MapProjectToDto(project);

		// 加载 MonoSpecs 信息
		await PopulateMonoSpecsInfoAsync(dto, project.Path);

		return dto;
	}

	/// <summary>
	/// Gets a paginated list of projects
	/// </summary>
	public async Task<PagedResultDto<ProjectDto>> GetListAsync(PagedAndSortedResultRequestDto input)
	{
		// All projects are loaded, and the paging and sorting fields of input are not applied.
		// TotalCount therefore equals the number of returned items.
		var projects = await _projectRepository.GetListAsync();
		var projectDtos = projects.Select(MapProjectToDto).ToList();

		// 为每个项目加载 MonoSpecs 信息
		foreach (var projectDto in projectDtos)
		{
			// Enrichment runs one project at a time and reads each project's directory, so list
			// latency grows with the project count. A failure only clears IsMonoSpecs for that
			// entry.
			await PopulateMonoSpecsInfoAsync(projectDto, projectDto.Path);
		}

		return new PagedResultDto<ProjectDto>(
			projectDtos.Count,
			projectDtos
		);
	}

	/// <summary>
	/// Maps a domain Project entity to ProjectDto
	/// </summary>
	private ProjectDto MapProjectToDto(CalsaBex.DomainServices.Project project)
	{
		// Copies only the stored fields. The MonoSpecs fields stay at their defaults until
		// PopulateMonoSpecsInfoAsync fills them.
		return new ProjectDto
		{
			Id = project.Id.Value,
			Name = project.Name,
			Path = project.Path,
			Description = project.Description,
			CreationTime = project.CreationTime,
			LastModificationTime = project.LastModificationTime
		};
	}

	/// <summary>
	/// 填充 MonoSpecs 信息到项目 DTO
	/// </summary>
	private async Task PopulateMonoSpecsInfoAsync(ProjectDto projectDto, string projectPath)
	{
		// Any exception here is logged and leaves the DTO reported as non-MonoSpecs instead of
		// failing the request. This includes sub-repository errors other than the legacy-config
		// case, even though IsMonoSpecs was already set to true.
		try
		{
			var monoSpecsConfig = await _monoSpecsService.GetConfigAsync(projectPath);

			if (monoSpecsConfig.IsMonoSpecs)
			{
				projectDto.IsMonoSpecs = true;
				projectDto.MonoSpecsVersion = monoSpecsConfig.Version;
				projectDto.MonoSpecsCommitWhenArchive = monoSpecsConfig.CommitWhenArchive;

				// 计算存储库目录：如果 repoDirectory 是相对路径，则基于项目路径解析
				var resolvedRepoDir = Path.Combine(projectPath, "repos");
				// With no configured directory the default is '<project>/repos'. A rooted value is
				// used as is, and a relative one such as 'src/repos' becomes
				// '<project>/src/repos'.
				if (!string.IsNullOrEmpty(monoSpecsConfig.RepoDirectory))
				{
					resolvedRepoDir = Path.IsPathRooted(monoSpecsConfig.RepoDirectory)
						? monoSpecsConfig.RepoDirectory
						: Path.Combine(projectPath, monoSpecsConfig.RepoDirectory);
				}

				projectDto.MonoSpecsRepoDirectory = resolvedRepoDir;

				// 获取子仓库列表
				try
				{
					var repositories = await _monoSpecsService.GetSubRepositoriesAsync(projectPath);
					projectDto.SubRepositories = await GetSubRepositoriesFromServiceAsync(projectPath, repositories);
				}
				catch (MonoSpecsManagementValidationException ex) when (ex.ErrorCode == "MONOSPECS_UNSUPPORTED_LEGACY_WORKSPACE_CONFIG")
				{
					// The legacy workspace error is downgraded to a warning. The project still
					// reports as MonoSpecs, but with an empty sub-repository list until it is
					// migrated.
					Logger.LogWarning(
						"MonoSpecs project {ProjectPath} uses a legacy workspace configuration. Sub-repositories are hidden until migrated.",
						projectPath);
					projectDto.SubRepositories = new();
				}
			}
			else
			{
				projectDto.IsMonoSpecs = false;
			}
		}
		catch (Exception ex)
		{
			Logger.LogError(ex, "Error populating MonoSpecs info for project path: {ProjectPath}", projectPath);
			projectDto.IsMonoSpecs = false;
		}
	}

	/// <summary>
	/// 将 RepositoryInfoDto 转换为 SubRepoInfoDto，并检查 AGENTS.md 文件
	/// </summary>
	private async Task<List<SubRepoInfoDto>> GetSubRepositoriesFromServiceAsync(string projectPath, List<RepositoryInfoDto> repositories)
	{
		var subRepos = new List<SubRepoInfoDto>();

		foreach (var repo in repositories)
		{
			// The display name is the last path segment, so 'libs/core' gives 'core'. A path
			// ending in a separator yields an empty segment, and the service-provided name is used
			// instead.
			var repoName = Path.GetFileName(repo.Path);
			// Each repository path is joined to the project path before the AGENTS.md check. Under
			// Path.Combine, a rooted repo.Path replaces the project path entirely.
			var subRepo = new SubRepoInfoDto
			{
				Name = !string.IsNullOrEmpty(repoName) ? repoName : repo.Name,
				Path = repo.Path,
				HasAgents = await CheckHasAgentsAsync(Path.Combine(projectPath, repo.Path))
			};
			subRepos.Add(subRepo);
		}

		return subRepos;
	}

	/// <summary>
	/// 检查子仓库下是否存在 AGENTS.md 文件
	/// </summary>
	private async Task<bool> CheckHasAgentsAsync(string repoPath)
	{
		try
		{
			// 处理相对路径
			var fullPath = repoPath;
			// A relative input occurs when the project path itself is relative. It is resolved
			// against the process working directory, not against any project root.
			if (!Path.IsPathRooted(repoPath))
			{
				fullPath = Path.Combine(Directory.GetCurrentDirectory(), repoPath);
			}

			var agentsPath = Path.Combine(fullPath, "AGENTS.md");
			return File.Exists(agentsPath);
		}
		catch
		{
			// Any file-system error is reported as 'no AGENTS.md' rather than failing the
			// enrichment.
			return false;
		}
	}

	/// <summary>
	/// Creates a new project
	/// </summary>
	[UnitOfWork(isTransactional: false)]
	public async Task<ProjectDto> CreateAsync(CreateProjectDto input)
	{
		// Pre-check: Path uniqueness
		var normalizedPath = Path.GetFullPath(input.Path).ToUpperInvariant();
		// Uniqueness keys are the full path and the trimmed name, both upper-cased invariantly, so
		// 'My App ' and 'my app' collide. A relative input path is made absolute against the
		// process working directory.
		var normalizedName = input.Name.Trim().ToUpperInvariant();

		if (await _projectRepository.ExistsWithNormalizedPathAsync(normalizedPath))
		{
			throw new UserFriendlyException(
				"A project with this path already exists.",
				logLevel: LogLevel.Warning);
		}

		// Pre-check: Name uniqueness
		if (await _projectRepository.ExistsWithNormalizedNameAsync(normalizedName))
		{
			throw new UserFriendlyException(
				"A project with this name already exists.",
				logLevel: LogLevel.Warning);
		}

		// Validate and create project directory before database operation
		if (!Directory.Exists(input.Path))
		{
			try
			{
				// The directory is created before the record is inserted. A path the process
				// cannot create therefore fails with a friendly error, and no row is written.
				Directory.CreateDirectory(input.Path);
			}
			catch (Exception ex)
			{
				throw new UserFriendlyException(
					$"Cannot create project directory: {ex.Message}",
					logLevel: LogLevel.Warning);
			}
		}

		// Create the domain entity
		var project = new DomainServices.Project(
			ProjectId.New(),
			input.Name,
			input.Path,
			input.Description
		);

		// Save to database
		await _projectRepository.InsertAsync(project);

		try
		{
			// History and counter events are best-effort: any failure is logged and project
			// creation still succeeds. Both events use the dedupe key 'project-created:<id>',
			// built from the new project id.
			var grain = _grainFactory.GetHistoricalTimelineGrain();
			await grain.RecordAsync(SystemHistoryFactory.CreateTimelineEvent(
				entityType: "project",
				entityId: project.Id.Value.ToString("D"),
				code: "project.created",
				dedupeKey: $"project-created:{project.Id.Value:D}",
				metadata: new
				{
					project.Name,
					project.Path,
					project.Description,
					CreatedByUserId = CurrentUser.Id?.ToString()
				},
				occurredAtUtc: project.CreationTime,
				projectId: project.Id.Value.ToString("D"),
				source: "project-app-service"));

			var counterGrain = _grainFactory.GetGlobalCounterGrain();
			// Adds one to the global projectCreatedCount metric, timestamped with the project's
			// creation time rather than the current time.
			await counterGrain.IncrementAsync(SystemHistoryFactory.CreateCounterMutation(
				metric: "projectCreatedCount",
				delta: 1,
				dedupeKey: $"project-created:{project.Id.Value:D}",
				occurredAtUtc: project.CreationTime));
		}
		catch (Exception ex)
		{
			Logger.LogWarning(
				ex,
				"Failed to emit project creation history for project {ProjectId}",
				project.Id.Value);
		}

		// Check if this project is a MonoSpecs project and notify achievement grain
		await TryReportMonoSpecDetectedAsync(project);

		return MapProjectToDto(project);
	}

	/// <summary>
	/// Sends the achievement event only when the new directory already holds a MonoSpecs config.
	/// Detection or grain failures are logged as warnings and never undo the creation, while
	/// cancellation is rethrown.
	/// </summary>
	private async Task TryReportMonoSpecDetectedAsync(DomainServices.Project project)
	{
		try
		{
			var monoSpecsConfig = await _monoSpecsService.GetConfigAsync(project.Path);
			if (!monoSpecsConfig.IsMonoSpecs)
			{
				return;
			}

			var grain = _grainFactory.GetDailyAchievementGrain();
			// The dedupe key ties the event to this project id and the create path. The metadata
			// is serialized as a JSON object of strings.
			await grain.ApplyAchievementEventAsync(new AchievementEventRequest
			{
				SourceAction = "monospec.detected",
				SourceDedupeKey = $"monospec.detected:project-create:{project.Id.Value:D}",
				OccurredAtUtc = DateTime.UtcNow,
				ProjectId = project.Id.Value.ToString("D"),
				MetadataJson = JsonSerializer.Serialize(new Dictionary<string, string>
				{
					["source"] = "project-create-backend",
					["projectPath"] = project.Path,
					["isMonoSpecs"] = "true",
				}),
			});
		}
		catch (Exception ex) when (ex is not OperationCanceledException)
		{
			Logger.LogWarning(
				ex,
				"Failed to report MonoSpecs detection for project {ProjectId}",
				project.Id.Value);
		}
	}

	/// <summary>
	/// Updates an existing project
	/// </summary>
	[UnitOfWork(isTransactional: false)]
	public async Task<ProjectDto> UpdateAsync(Guid id, UpdateProjectDto input)
	{
		var projectId = ProjectId.From(id);
		var project = await _projectRepository.GetAsync(projectId);

		// Pre-check: Path uniqueness (excluding current project)
		var normalizedPath = Path.GetFullPath(input.Path).ToUpperInvariant();
		var normalizedName = input.Name.Trim().ToUpperInvariant();

		// Uses the same normalized keys as creation, but a match is tolerated when it is this
		// project itself. Saving unchanged values therefore does not conflict with the project's
		// own record.
		var existingProjectByPath = await _projectRepository.GetByNormalizedPathAsync(normalizedPath);
		if (existingProjectByPath != null && existingProjectByPath.Id != projectId)
		{
			throw new UserFriendlyException(
				"A project with this path already exists.",
				logLevel: LogLevel.Warning);
		}

		// Pre-check: Name uniqueness (excluding current project)
		var existingProjectByName = await _projectRepository.GetByNormalizedNameAsync(normalizedName);
		if (existingProjectByName != null && existingProjectByName.Id != projectId)
		{
			throw new UserFriendlyException(
				"A project with this name already exists.",
				logLevel: LogLevel.Warning);
		}

		// Validate and create project directory if it doesn't exist
		if (!Directory.Exists(input.Path))
		{
			try
			{
				// A new path is created if missing, but nothing is moved or copied from the old
				// path. Only the stored path changes.
				Directory.CreateDirectory(input.Path);
			}
			catch (Exception ex)
			{
				throw new UserFriendlyException(
					$"Cannot create project directory: {ex.Message}",
					logLevel: LogLevel.Warning);
			}
		}

		// Update project properties using domain entity methods
		project.UpdateName(input.Name);
		project.UpdatePath(input.Path);
		project.UpdateDescription(input.Description);

		// Save changes explicitly (repositories don't auto-save)
		await _projectRepository.UpdateAsync(project);

		return MapProjectToDto(project);
	}

	/// <summary>
	/// Deletes a project
	/// </summary>
	public async Task DeleteAsync(Guid id)
	{
		var projectId = ProjectId.From(id);
		// FindAsync plus the null check below turns a missing id into a friendly 'Project not
		// found' message.
		var project = await _projectRepository.FindAsync(projectId);

		if (project == null)
		{
			throw new UserFriendlyException(
				"Project not found",
				logLevel: LogLevel.Warning);
		}

		// Check if project has unarchived sessions - prevent deletion if active sessions exist
		var activeSessions = (await _sessionRepository.GetSessionsByProjectIdsAsync(new List<ProjectId> { projectId }))
			.Select(session => new
			{
				session.Id,
				session.Title,
				session.CreationTime,
				session.Status
			})
			.ToList() // 先将数据加载到内存中
			.Where(s => s.Status != SessionStatus.Archived)
			.ToList();

		// Any session whose status is not Archived blocks deletion. The list is attached both as
		// UnarchivedSessions and inside a ProjectDeletionBlockedResponse, so clients can show
		// which sessions to archive.
		if (activeSessions.Any())
		{
			var unarchivedSessions = activeSessions
				.Select(s => new UnarchivedSessionDto
				{
					Id = s.Id,
					Title = s.Title,
					CreatedAt = s.CreationTime,
					Status = s.Status.ToString()
				})
				.ToList();

			var blockedResponse = new ProjectDeletionBlockedResponse
			{
				Message = $"Cannot delete project. There are {activeSessions.Count} unarchived session(s).",
				UnarchivedSessions = unarchivedSessions
			};

			// 使用 ABP 的 UserFriendlyException 并附加数据
			throw new UserFriendlyException(
				$"Cannot delete project. There are {activeSessions.Count} unarchived session(s).",
				logLevel: LogLevel.Warning)
				.WithData("UnarchivedSessions", unarchivedSessions)
				.WithData("BlockedResponse", blockedResponse);
		}

		try
		{
			// The git watcher is dropped only after the record delete succeeds. A failure in
			// either step is logged with the original exception and replaced by a generic retry
			// message.
			await _projectRepository.DeleteAsync(project);
			LazyServiceProvider.LazyGetRequiredService<IProjectGitWatcherRegistry>().Remove(projectId);
			Logger.LogInformation("Project {ProjectId} deleted successfully", projectId);
		}
		catch (Exception ex)
		{
			Logger.LogError(ex, "Failed to delete project {ProjectId}", projectId);
			throw new UserFriendlyException(
				"Failed to delete project. Please try again.",
				logLevel: LogLevel.Warning);
		}
	}

	/// <summary>
	/// 验证子路径的安全性
	/// </summary>
	/// <param name="projectPath">项目根路径</param>
	/// <param name="subPath">子仓库相对路径</param>
	/// <returns>完整的物理路径</returns>
	/// <exception cref="ArgumentException">当路径不安全或超出项目范围时</exception>
	/// <exception cref="DirectoryNotFoundException">子仓库路径不存在时</exception>
	private Task<string> ValidateSubPathAsync(string projectPath, string subPath)
	{
		// 1. 解析项目物理路径
		var projectFullPath = Path.GetFullPath(projectPath);

		// 确保项目路径以分隔符结尾，防止部分匹配攻击
		var projectFullPathWithSeparator = projectFullPath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;

		// 2. 基本的路径组件检查
		if (subPath.Contains(".."))
		{
			// Any occurrence of '..' is refused before resolution, including one inside a segment
			// name such as 'a..b'.
			throw new ArgumentException("子仓库路径格式无效：路径不能包含父目录引用");
		}

		// 3. 解析完整路径并验证是否在项目范围内
		var combinedPath = Path.Combine(projectFullPath, subPath);
		// A rooted subPath makes Path.Combine return it unchanged. Containment is then decided by
		// the prefix test below, not by the combine.
		var resolvedPath = Path.GetFullPath(combinedPath);

		// The resolved path must equal the root or start with the root plus a separator; the
		// separator stops '/work/app2' from passing as inside '/work/app'. For root '/work/app'
		// and subPath 'libs/core' the result is '/work/app/libs/core'. The comparison ignores case
		// on every platform.
		if (!resolvedPath.Equals(projectFullPath, StringComparison.OrdinalIgnoreCase)
			&& !resolvedPath.StartsWith(projectFullPathWithSeparator, StringComparison.OrdinalIgnoreCase))
		{
			throw new UnauthorizedAccessException("无权限访问该路径：子路径在项目目录之外");
		}

		// 4. 检查文件系统路径是否存在
		if (!Directory.Exists(resolvedPath))
		{
			// The directory must already exist, so this check cannot be used to choose a directory
			// that has not been created yet.
			throw new DirectoryNotFoundException($"子仓库路径不存在：{subPath}");
		}

		// The work is synchronous. The Task wrapper only lets callers await it like the other
		// resolvers.
		return Task.FromResult(resolvedPath);
	}

	/// <summary>
	/// Gets the Git repository URL for a project
	/// </summary>
	public async Task<RepositoryUrlResponseDto> GetRepositoryUrlAsync(Guid id)
	{
		var projectId = ProjectId.From(id);
		// Returns whatever remote URL the git service reports for the project directory, with no
		// further checks here.
		var project = await _projectRepository.GetAsync(projectId);

		// 获取项目的 Git 远程 URL
		var repositoryUrl = await _gitService.GetRemoteUrlAsync(project.Path);

		return new RepositoryUrlResponseDto
		{
			RepositoryUrl = repositoryUrl
		};
	}

	/// <summary>
	/// Validates whether a file system path is valid for creating a hagiproject.
	/// </summary>
	public async Task<PathValidationResponseDto> ValidatePathAsync(string path)
	{
		try
		{
			// Step 1: Basic parameter check
			if (string.IsNullOrWhiteSpace(path))
			{
				// Blank input reports the PathNotFound status rather than a dedicated status.
				return new PathValidationResponseDto
				{
					IsValid = false,
					Status = PathValidationStatus.PathNotFound,
					Message = "Path cannot be empty"
				};
			}

			// Normalize path for comparison
			var normalizedPath = Path.GetFullPath(path).ToUpperInvariant();

			// Step 2: Check if path exists
			if (!Directory.Exists(path))
			{
				// Reached only for a well-formed path, because GetFullPath above has already
				// thrown into the format handler at the bottom for malformed input.
				return new PathValidationResponseDto
				{
					IsValid = false,
					Status = PathValidationStatus.PathNotFound,
					Message = "The specified path does not exist"
				};
			}

			// Step 3: Verify it's a directory, not a file
			var attributes = File.GetAttributes(path);
			// Turns a non-directory attribute set into the NotADirectory status with PathType
			// 'File'.
			if ((attributes & FileAttributes.Directory) != FileAttributes.Directory)
			{
				return new PathValidationResponseDto
				{
					IsValid = false,
					Status = PathValidationStatus.NotADirectory,
					Message = "The specified path is not a directory",
					PathType = "File"
				};
			}

			// Step 4: Check directory contents (warn if empty, but don't block)
			try
			{
				// An empty directory is still valid but returns early with the EmptyDirectory
				// status and a confirmation message. The duplicate-registration check below is
				// therefore skipped for empty directories.
				var directoryEntries = Directory.EnumerateFileSystemEntries(path).Any();
				if (!directoryEntries)
				{
					var emptyDirectoryResponse = new PathValidationResponseDto
					{
						IsValid = true,
						Status = PathValidationStatus.EmptyDirectory,
						Message = "The directory is empty. Please confirm you have selected the correct path."
					};
					await PopulateMonoSpecsValidationInfoAsync(emptyDirectoryResponse, path);
					return emptyDirectoryResponse;
				}
			}
			catch (UnauthorizedAccessException)
			{
				// Directory is readable but we can't enumerate contents - this is OK
				TryLogWarning("Cannot access directory contents for path: {Path}", path);
			}

			// Step 5: Check for duplicate project registration
			var existingProject = await _projectRepository.GetByNormalizedPathAsync(normalizedPath);
			// A registered path still reports IsValid true with the DuplicatePath status and the
			// existing project's name, leaving the decision to the caller. It is CreateAsync that
			// rejects the duplicate.
			if (existingProject != null)
			{
				var duplicateResponse = new PathValidationResponseDto
				{
					IsValid = true,
					Status = PathValidationStatus.DuplicatePath,
					Message = $"This path is already registered as project '{existingProject.Name}'"
				};
				await PopulateMonoSpecsValidationInfoAsync(duplicateResponse, path);
				return duplicateResponse;
			}

			// All checks passed - valid path
			var validPathResponse = new PathValidationResponseDto
			{
				IsValid = true,
				Status = PathValidationStatus.Valid,
				Message = string.Empty
			};
			// Every successful outcome is enriched with MonoSpecs config details. A failure during
			// that step never changes IsValid.
			await PopulateMonoSpecsValidationInfoAsync(validPathResponse, path);
			return validPathResponse;
		}
		catch (Exception ex) when (ex is ArgumentException or PathTooLongException or NotSupportedException)
		{
			// Invalid path format
			return new PathValidationResponseDto
			{
				IsValid = false,
				Status = PathValidationStatus.PathNotFound,
				Message = "The path format is invalid or contains unsupported characters"
			};
		}
		catch (Exception ex)
		{
			// Unknown error
			TryLogError(ex, "Error validating path: {Path}", path);
			// Unexpected errors are logged through the best-effort helper and reported as
			// PathNotFound with a generic message.
			return new PathValidationResponseDto
			{
				IsValid = false,
				Status = PathValidationStatus.PathNotFound,
				Message = "An error occurred while validating the path"
			};
		}
	}

	private async Task PopulateMonoSpecsValidationInfoAsync(PathValidationResponseDto response, string projectPath)
	{
		try
		{
			// Invalid YAML, a missing config, access denial and any other exception all end as
			// HasMonoSpecsConfig false. Every case except the missing config is also logged as a
			// warning.
			var monoSpecsConfig = await _monoSpecsService.GetConfigAsync(projectPath);
			if (!monoSpecsConfig.IsMonoSpecs)
			{
				response.HasMonoSpecsConfig = false;
				return;
			}

			response.HasMonoSpecsConfig = true;
			response.MonoSpecsConfigPath = monoSpecsConfig.ConfigPath;
			// RepoDirectory is passed through as configured. PopulateMonoSpecsInfoAsync, by
			// contrast, resolves it against the project path.
			response.MonoSpecsRepoDirectory = monoSpecsConfig.RepoDirectory;
			response.MonoSpecsCommitWhenArchive = monoSpecsConfig.CommitWhenArchive;
		}
		catch (MonoSpecsConfigInvalidException ex)
		{
			TryLogWarning(ex,
				"Invalid .tallatia/monospecs.yaml detected during path validation: {Path}", projectPath);
			response.HasMonoSpecsConfig = false;
		}
		catch (MonoSpecsConfigNotFoundException)
		{
			response.HasMonoSpecsConfig = false;
		}
		catch (UnauthorizedAccessException ex)
		{
			TryLogWarning(ex,
				"Access denied while reading MonoSpecs config during path validation: {Path}", projectPath);
			response.HasMonoSpecsConfig = false;
		}
		catch (Exception ex)
		{
			TryLogWarning(ex,
				"Unexpected error while detecting MonoSpecs config during path validation: {Path}", projectPath);
			response.HasMonoSpecsConfig = false;
		}
	}

	/// <summary>
	/// These wrappers swallow exceptions thrown by the logger itself, so logging can never change a
	/// validation result.
	/// </summary>
	private void TryLogWarning(string message, params object?[] args)
	{
		try
		{
			Logger.LogWarning(message, args);
		}
		catch
		{
			// Logging is best-effort in path validation flow.
		}
	}

	private void TryLogWarning(Exception exception, string message, params object?[] args)
	{
		try
		{
			Logger.LogWarning(exception, message, args);
		}
		catch
		{
			// Logging is best-effort in path validation flow.
		}
	}

	private void TryLogError(Exception exception, string message, params object?[] args)
	{
		try
		{
			Logger.LogError(exception, message, args);
		}
		catch
		{
			// Logging is best-effort in path validation flow.
		}
	}

	/// <summary>
	/// Scans a directory tree for Git repositories.
	/// Returns a list of repository paths and whether each is a MonoSpecs project.
	/// </summary>
	public async Task<ScanGitReposResponseDto> ScanGitReposAsync(ScanGitReposRequestDto request)
	{
		try
		{
			// Validate parameters
			if (string.IsNullOrWhiteSpace(request.RootPath))
			{
				return new ScanGitReposResponseDto
				{
					Success = false,
					ErrorMessage = "Root path cannot be empty"
				};
			}

			// Depth outside 1..10 is rejected before any disk access; for example, MaxDepth 0 or
			// 11 returns Success false.
			if (request.MaxDepth < 1 || request.MaxDepth > 10)
			{
				return new ScanGitReposResponseDto
				{
					Success = false,
					ErrorMessage = "Max depth must be between 1 and 10"
				};
			}

			// Scan for Git repositories
			var repositoryPaths = await _gitService.ScanForGitReposAsync(
				request.RootPath,
				request.MaxDepth,
				request.ExcludeHidden,
				request.ExcludePatterns,
				maxFoldersPerLevel: 1000);

			// Build response with MonoSpecs detection
			var repositories = new List<GitRepoDto>();

			// The scan itself caps each level at 1000 folders. Each repository found is then
			// probed for MonoSpecs data one at a time.
			foreach (var repoPath in repositoryPaths)
			{
				var repoName = Path.GetFileName(repoPath);

				// Check if this is a MonoSpecs project using DomainServices
				var isMonoSpecs = false;
				try
				{
					// A failed probe logs a warning and marks the repository as non-MonoSpecs
					// instead of failing the scan. Cancellation propagates to the outer handler,
					// which reports it as a scan failure.
					var monoSpecsData = await _monoSpecsService.GetMonoSpecsDataAsync(repoPath);
					isMonoSpecs = monoSpecsData.Config.IsMonoSpecs;
				}
				catch (Exception ex) when (ex is not OperationCanceledException)
				{
					Logger.LogWarning(ex, "Failed to detect MonoSpecs configuration for {RepoPath}", repoPath);
				}

				// Create repository DTO
				var repoDto = new GitRepoDto
				{
					Name = repoName,
					Path = repoPath,
					RelativePath = GetRelativePath(request.RootPath, repoPath),
					IsMonoSpecs = isMonoSpecs
				};

				repositories.Add(repoDto);
			}

			// Sort repositories by name for consistent ordering
			repositories.Sort((a, b) => string.Compare(a.Name, b.Name, StringComparison.OrdinalIgnoreCase));

			// Sorting is case-insensitive by folder name. List.Sort is not stable, so repositories
			// with the same name in different folders keep no fixed relative order.
			Logger.LogInformation(
				"Found {Count} Git repositories in {RootPath}",
				repositories.Count,
				request.RootPath);

			return new ScanGitReposResponseDto
			{
				Success = true,
				Repositories = repositories
			};
		}
		catch (Exception ex)
		{
			Logger.LogError(ex,
				"Failed to scan for Git repositories in {RootPath}",
				request.RootPath);

			// Any failure, including cancellation, becomes Success false carrying the exception
			// message.
			return new ScanGitReposResponseDto
			{
				Success = false,
				ErrorMessage = $"Failed to scan directory: {ex.Message}"
			};
		}
	}

	/// <summary>
	/// Gets the relative path from base to full path
	/// </summary>
	private static string GetRelativePath(string basePath, string fullPath)
	{
		try
		{
			// For root '/src' and '/src/a/b' this gives 'a/b'. If the computation throws, the
			// absolute path is returned instead.
			return Path.GetRelativePath(basePath, fullPath);
		}
		catch
		{
			return fullPath;
		}
	}

	/// <summary>
	/// Validates MonoSpecs workspace configuration for a project.
	/// </summary>
	public async Task<ValidateMonoSpecsResponseDto> ValidateMonoSpecsConfigAsync(ValidateMonoSpecsRequestDto request)
	{
		// Starts invalid with empty lists. Only the branch that finds IsMonoSpecs true sets
		// IsValid; every other path appends exactly one error, and Warnings is never filled here.
		var response = new ValidateMonoSpecsResponseDto
		{
			IsValid = false,
			Warnings = new List<string>(),
			Errors = new List<string>()
		};

		// Check if project path exists
		if (!Directory.Exists(request.ProjectPath))
		{
			response.Errors.Add("Project path does not exist");
			return response;
		}

		// Check for .tallatia/monospecs.yaml with parent directory traversal
		try
		{
			// A missing config and an invalid config each produce their own message. Any other
			// exception is logged and its message appended as a reading error.
			var monoSpecsData = await _monoSpecsService.GetMonoSpecsDataAsync(request.ProjectPath);
			if (!monoSpecsData.Config.IsMonoSpecs)
			{
				response.Errors.Add("No valid .tallatia/monospecs.yaml file found under project root or configuration is invalid");
				return response;
			}

			// Config found - validation successful
			response.IsValid = true;
			response.Config = new MonoSpecsConfigDetailsDto
			{
				Version = monoSpecsData.Config.Version,
				RepoDirectory = monoSpecsData.Config.RepoDirectory
			};
		}
		catch (MonoSpecsConfigNotFoundException)
		{
			response.Errors.Add("No .tallatia/monospecs.yaml file found under project root");
		}
		catch (MonoSpecsConfigInvalidException ex)
		{
			response.Errors.Add($"Invalid YAML syntax: {ex.Message}");
		}
		catch (Exception ex)
		{
			Logger.LogError(ex, "Error validating MonoSpecs configuration at {Path}", request.ProjectPath);
			response.Errors.Add($"Error reading configuration: {ex.Message}");
		}

		return response;
	}

	/// <summary>
	/// Gets or creates the built-in MonoSpecs demo project.
	/// Idempotent — returns the same project on repeated calls.
	/// </summary>
	public async Task<ProjectDto> CreateDemoProjectAsync()
	{
			// The demo lives at '<data root>/repos/monospecs-demo'. Its normalized form is the
			// same key CreateAsync uses for its path uniqueness check.
			var demoProjectPath = ResolveDemoProjectPath();
			var normalizedPath = NormalizeProjectPath(demoProjectPath);

		// Fast-path: demo project is already registered
		var existing = await _projectRepository.GetByNormalizedPathAsync(normalizedPath);
		// Repeated calls return the registered project without touching the directory.
		if (existing is not null)
		{
			return await MapAndPopulateProjectDtoAsync(existing);
		}

		// Prepare the runtime-writable directory state before registering the project.
		PrepareDemoProjectDirectory(demoProjectPath);

		// Re-check for a concurrent registration on the same normalized path (condition 3)
		existing = await _projectRepository.GetByNormalizedPathAsync(normalizedPath);
		// Preparing the directory can take time, so the registration is looked up again. If
		// another call registered it in the meantime, that project is returned instead of creating
		// a second one.
		if (existing is not null)
		{
			return await MapAndPopulateProjectDtoAsync(existing);
		}

		try
		{
				// Goes through the public CreateAsync, so its name pre-check also applies: an
				// existing project named 'MonoSpecs Demo' at another path makes registration fail.
				// CreateAsync returns an unenriched DTO, which is why the MonoSpecs fields are
				// populated afterwards.
				var project = await CreateAsync(new CreateProjectDto
			{
				Name = DemoProjectName,
				Path = demoProjectPath,
				Description = DemoProjectDescription,
			});

			await PopulateMonoSpecsInfoAsync(project, project.Path);
			return project;
		}
		catch (UserFriendlyException ex)
		{
			// Both handlers wrap the failure into one friendly message that names the demo path
			// and keeps the inner message text.
			throw new UserFriendlyException(
				$"Failed to register the demo project at '{demoProjectPath}': {ex.Message}",
				logLevel: LogLevel.Warning);
		}
		catch (Exception ex)
		{
			throw new UserFriendlyException(
				$"Failed to register the demo project at '{demoProjectPath}': {ex.Message}",
				logLevel: LogLevel.Warning);
		}
	}

	/// <summary>
	/// Shared by both early returns, so an existing demo project comes back with the same MonoSpecs
	/// fields as a newly created one.
	/// </summary>
	private async Task<ProjectDto> MapAndPopulateProjectDtoAsync(DomainServices.Project project)
	{
		var dto = MapProjectToDto(project);
		await PopulateMonoSpecsInfoAsync(dto, project.Path);
		return dto;
	}

	private void PrepareDemoProjectDirectory(string demoProjectPath)
	{
		var markerPath = Path.Combine(demoProjectPath, DemoProjectMarkerRelativePath);
		// Condition 1: marker exists — demo project already prepared
		if (File.Exists(markerPath))
		{
			return;
		}

		// Check whether the target path holds unrelated content
		if (Directory.Exists(demoProjectPath) && Directory.EnumerateFileSystemEntries(demoProjectPath).Any())
		{
			// A non-empty directory without the marker is never overwritten. Only an absent or
			// empty directory may receive the bundle.
			throw new UserFriendlyException(
				$"The demo project directory '{demoProjectPath}' already exists, is not empty and is not a MonoSpecs demo project.",
				logLevel: LogLevel.Warning);
		}

		// Validate the bundled demo content exists
		var bundledDirectory = ResolveBundledDemoDirectory();
		// The bundle path comes from options and is resolved against the application base
		// directory. A missing or empty bundle stops provisioning before anything is copied.
		if (!Directory.Exists(bundledDirectory) || !Directory.EnumerateFileSystemEntries(bundledDirectory).Any())
		{
			throw new UserFriendlyException(
				$"The bundled MonoSpecs demo content is missing from this installation (expected at '{bundledDirectory}').",
				logLevel: LogLevel.Warning);
		}

		// Copying is the last step. On the next call the marker check succeeds only if the copied
		// bundle includes the marker file.
		DemoProjectBundleCopier.CopyBundle(bundledDirectory, demoProjectPath);
	}

	private string ResolveBundledDemoDirectory()
	{
		return RuntimePathResolver.ResolveProgramPath(
			_demoProjectOptions.Value.BundledDirectoryPath,
			AppContext.BaseDirectory);
	}

	private string ResolveDemoProjectPath()
	{
		// Builds the data root from the configured home and the DataDir setting. Only the final
		// 'repos/monospecs-demo' segments are fixed.
		return Path.Combine(
			RuntimePathResolver.ResolveDataRoot(
				RuntimePathsOptions.ResolveConfiguredHome(_configuration),
				_configuration["DataDir"]),
			"repos",
			"monospecs-demo");
	}

	private static string NormalizeProjectPath(string path)
	{
		// Same normalization as CreateAsync: the full path upper-cased invariantly, so lookups
		// match the stored key.
		return Path.GetFullPath(path).ToUpperInvariant();
	}

	/// <summary>
	/// 获取项目仓库的 DESIGN.md 文档
	/// </summary>
	public async Task<ProjectDesignDocumentDto> GetDesignDocumentAsync(Guid id, string? repositoryPath = null)
	{
		var project = await RequireProjectAsync(id);
		// A blank repository path means the project root. Any other value is trimmed, and the
		// resolver then confines it to an existing directory inside the project.
		var normalizedRepositoryPath = NormalizeRepositoryPath(repositoryPath);
		var directoryPath = await ResolveDesignDocumentDirectoryAsync(project.Path, normalizedRepositoryPath);
		var targetPath = Path.Combine(directoryPath, DesignMdFileName);

		// A missing file is not an error. The DTO reports Exists false, empty content and a null
		// version, which SaveDesignDocumentAsync treats as 'expect no file'.
		if (!File.Exists(targetPath))
		{
			return new ProjectDesignDocumentDto
			{
				Path = targetPath,
				RepositoryPath = normalizedRepositoryPath,
				Content = string.Empty,
				Exists = false,
				Version = null
			};
		}

		var content = await File.ReadAllTextAsync(targetPath);
		// The client must send this token back as ExpectedVersion when saving.
		var version = BuildDesignDocumentVersion(targetPath);

		return new ProjectDesignDocumentDto
		{
			Path = targetPath,
			RepositoryPath = normalizedRepositoryPath,
			Content = content,
			Exists = true,
			Version = version
		};
	}

	/// <summary>
	/// 保存项目仓库的 DESIGN.md 文档
	/// </summary>
	public async Task<SaveProjectDesignDocumentResultDto> SaveDesignDocumentAsync(Guid id, UpdateProjectDesignDocumentRequestDto input)
	{
		ArgumentNullException.ThrowIfNull(input);

		var project = await RequireProjectAsync(id);
		var normalizedRepositoryPath = NormalizeRepositoryPath(input.RepositoryPath);
		var directoryPath = await ResolveDesignDocumentDirectoryAsync(project.Path, normalizedRepositoryPath);
		var targetPath = Path.Combine(directoryPath, DesignMdFileName);

		// The project root may not exist yet. Sub-repository directories have already been
		// required to exist by ValidateSubPathAsync.
		Directory.CreateDirectory(directoryPath);

		var exists = File.Exists(targetPath);
		var currentVersion = exists ? BuildDesignDocumentVersion(targetPath) : null;
		var expectedVersion = NormalizeVersion(input.ExpectedVersion);

		// Optimistic check: the token from the last read must match the file as it is now.
		// Creating a new file needs a blank ExpectedVersion, because both sides are then null.
		// Sending a token for a missing file, or a blank one for an existing file, is a conflict.
		if (!string.Equals(currentVersion, expectedVersion, StringComparison.Ordinal))
		{
			throw new BusinessException(
				"PCode.Project.DesignMdVersionConflict",
				$"DESIGN.md at '{targetPath}' changed on disk. Reload before saving again.",
				logLevel: LogLevel.Warning);
		}

		// Null content writes an empty file.
		await File.WriteAllTextAsync(targetPath, input.Content ?? string.Empty);
		// The new token is taken from the written file, so the client can save again without
		// reloading.
		var savedVersion = BuildDesignDocumentVersion(targetPath);

		return new SaveProjectDesignDocumentResultDto
		{
			Path = targetPath,
			RepositoryPath = normalizedRepositoryPath,
			Created = !exists,
			Version = savedVersion
		};
	}

	/// <summary>
	/// A root-level document needs no containment check. A repository path goes through
	/// ValidateSubPathAsync and so must already exist.
	/// </summary>
	private Task<string> ResolveDesignDocumentDirectoryAsync(string projectPath, string? repositoryPath)
	{
		if (string.IsNullOrWhiteSpace(repositoryPath))
		{
			return Task.FromResult(Path.GetFullPath(projectPath));
		}

		return ValidateSubPathAsync(projectPath, repositoryPath);
	}

	private static string? NormalizeRepositoryPath(string? repositoryPath)
	{
		if (string.IsNullOrWhiteSpace(repositoryPath))
		{
			return null;
		}

		return repositoryPath.Trim();
	}

	private static string? NormalizeVersion(string? version)
	{
		return string.IsNullOrWhiteSpace(version) ? null : version.Trim();
	}

	/// <summary>
	/// The token is '&lt;last-write ticks in hex&gt;-&lt;length in hex&gt;', so a 1234-byte file
	/// gives the suffix '4d2'. Refresh discards cached file info so a just-written file is measured
	/// anew. Two writes with the same length and timestamp give the same token.
	/// </summary>
	private static string BuildDesignDocumentVersion(string path)
	{
		var fileInfo = new FileInfo(path);
		fileInfo.Refresh();
		return string.Create(
			CultureInfo.InvariantCulture,
			$"{fileInfo.LastWriteTimeUtc.Ticks:x}-{fileInfo.Length:x}");
	}

	/// <summary>
	/// 获取上游官方 Design 站点索引。
	/// </summary>
	public async Task<ProjectDesignSiteIndexDto> GetDesignSiteIndexAsync(Guid id, CancellationToken cancellationToken = default)
	{
		// The project lookup only confirms the project exists. The catalog is fetched afresh on
		// every call, with no caching in this class.
		await RequireProjectAsync(id);
		var catalog = await FetchDesignSiteCatalogAsync(cancellationToken);
		return catalog.Payload;
	}

	/// <summary>
	/// 获取上游官方 Design 站点详情。
	/// </summary>
	public async Task<ProjectDesignSiteDocumentDto> GetDesignSiteDocumentAsync(Guid id, string slug, CancellationToken cancellationToken = default)
	{
		await RequireProjectAsync(id);
		var normalizedSlug = NormalizeDesignSiteSlug(slug);
		var catalog = await FetchDesignSiteCatalogAsync(cancellationToken);
		// Only slugs present in the freshly fetched catalog can be proxied. The download URL comes
		// from that catalog entry, never from the request.
		var entry = FindDesignSiteEntry(catalog.Payload, normalizedSlug)
			?? throw new BusinessException(
				"PCode.Project.DesignSite.EntryUnavailable",
				$"Design entry '{normalizedSlug}' is unavailable from the bounded catalog.",
				logLevel: LogLevel.Warning);

		using var request = new HttpRequestMessage(HttpMethod.Get, entry.DesignDownloadUrl);
		// Markdown is preferred but plain text is accepted. The body's actual type is not checked
		// against either.
		request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("text/markdown"));
		request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("text/plain"));

		using var timeoutCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
		// The linked source fires after 8 seconds or when the caller cancels, whichever comes
		// first. The catch below tells the two apart by checking the caller's token.
		timeoutCts.CancelAfter(DesignSiteProxyTimeout);

		try
		{
			var client = _httpClientFactory.CreateClient(DesignSiteProxyClientName);
			// ResponseHeadersRead lets the status be checked before the body is read. The timeout
			// still covers the body read that follows.
			using var upstreamResponse = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, timeoutCts.Token);
			if (!upstreamResponse.IsSuccessStatusCode)
			{
				ThrowDesignSiteUpstreamFailure(
					upstreamResponse.StatusCode,
					"PCode.Project.DesignSite.EntryUnavailable",
					$"Design entry '{normalizedSlug}' is unavailable on the upstream site.");
			}

			var content = await upstreamResponse.Content.ReadAsStringAsync(timeoutCts.Token);
			// A whitespace-only body is treated as an invalid payload rather than as an empty
			// document.
			if (string.IsNullOrWhiteSpace(content))
			{
				throw new BusinessException(
					"PCode.Project.DesignSite.InvalidPayload",
					"Design site upstream returned an empty DESIGN.md payload.",
					logLevel: LogLevel.Warning);
			}

			// Upstream caching headers are passed through so the caller can forward them.
			return new ProjectDesignSiteDocumentDto
			{
				Slug = entry.Slug,
				Title = entry.Title,
				Content = content,
				DetailUrl = entry.DetailUrl,
				DesignDownloadUrl = entry.DesignDownloadUrl,
				CacheControl = ReadHeader(upstreamResponse, "Cache-Control"),
				ETag = ReadHeader(upstreamResponse, "ETag"),
				LastModified = ReadHeader(upstreamResponse, "Last-Modified"),
				Expires = ReadHeader(upstreamResponse, "Expires"),
			};
		}
		catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested)
		{
			// Only the internal timeout becomes a business error. Caller cancellation is excluded
			// by the filter and propagates as OperationCanceledException.
			throw new BusinessException(
				"PCode.Project.DesignSite.UpstreamTimeout",
				"Design site upstream timed out before the DESIGN.md payload was available.",
				logLevel: LogLevel.Warning);
		}
		catch (HttpRequestException ex)
		{
			throw new BusinessException(
				"PCode.Project.DesignSite.UpstreamFailure",
				$"Design site upstream request failed: {ex.Message}",
				logLevel: LogLevel.Warning);
		}
	}

	/// <summary>
	/// 代理上游 Design 预览图，并叠加项目级缓存。
	/// </summary>
	public async Task<ProjectDesignSitePreviewResultDto> GetDesignSitePreviewAsync(Guid id, string slug, string theme = "light", CancellationToken cancellationToken = default)
	{
		await RequireProjectAsync(id);
		var normalizedSlug = NormalizeDesignSiteSlug(slug);
		// The theme defaults to light and must be light or dark after trimming and lower-casing,
		// so ' Dark ' becomes 'dark'.
		var normalizedTheme = NormalizePreviewTheme(theme);
		// The catalog is fetched even when a cached image exists, because the preview URL inside
		// it is part of the cache key.
		var catalog = await FetchDesignSiteCatalogAsync(cancellationToken);
		var entry = FindDesignSiteEntry(catalog.Payload, normalizedSlug)
			?? throw new BusinessException(
				"PCode.Project.DesignSite.EntryUnavailable",
				$"Design entry '{normalizedSlug}' is unavailable from the bounded catalog.",
				logLevel: LogLevel.Warning);

		// Picks the URL for the requested theme from the entry. A blank value for that theme is
		// reported as an invalid payload.
		var previewUrl = normalizedTheme == "dark" ? entry.PreviewDarkImageUrl : entry.PreviewLightImageUrl;
		if (string.IsNullOrWhiteSpace(previewUrl))
		{
			throw new BusinessException(
				"PCode.Project.DesignSite.InvalidPayload",
				$"Design entry '{normalizedSlug}' does not expose a preview image for theme '{normalizedTheme}'.",
				logLevel: LogLevel.Warning);
		}

		// One cache directory under the system temp path is shared by all projects and all service
		// instances.
		var cacheDirectory = Path.Combine(
			Path.GetTempPath(),
			"pcode",
			"design-site-preview-cache");
		Directory.CreateDirectory(cacheDirectory);
		// Cleanup runs before the lookup, at most once per interval. It may delete the very entry
		// about to be read if that entry has expired.
		await CleanupPreviewCacheAsync(cacheDirectory, cancellationToken);

		// The key is the SHA-256 of 'slug|theme|url' as 64 lowercase hex characters. It names both
		// the metadata file and the image file.
		var cacheKey = ComputePreviewCacheKey(normalizedSlug, normalizedTheme, previewUrl);
		var metadataPath = Path.Combine(cacheDirectory, $"{cacheKey}.json");
		var cachedResult = await TryGetCachedPreviewAsync(metadataPath, cancellationToken);
		if (cachedResult is not null)
		{
			// A cache hit returns the stored path and headers without any upstream request for the
			// image.
			return cachedResult;
		}

		using var request = new HttpRequestMessage(HttpMethod.Get, previewUrl);
		request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("image/*"));

		using var timeoutCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
		timeoutCts.CancelAfter(DesignSiteProxyTimeout);

		try
		{
			var client = _httpClientFactory.CreateClient(DesignSiteProxyClientName);
			using var upstreamResponse = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, timeoutCts.Token);
			if (!upstreamResponse.IsSuccessStatusCode)
			{
				ThrowDesignSiteUpstreamFailure(
					upstreamResponse.StatusCode,
					"PCode.Project.DesignSite.EntryUnavailable",
					$"Preview image for design entry '{normalizedSlug}' is unavailable on the upstream site.");
			}

			var contentType = upstreamResponse.Content.Headers.ContentType?.MediaType;
			// A content type that is missing or not an image is rejected before anything is
			// written to the cache.
			if (string.IsNullOrWhiteSpace(contentType) ||
				!contentType.StartsWith("image/", StringComparison.OrdinalIgnoreCase))
			{
				throw new BusinessException(
					"PCode.Project.DesignSite.InvalidPayload",
					"Design site upstream returned a preview payload that is not an image.",
					logLevel: LogLevel.Warning);
			}

			await using var previewStream = await upstreamResponse.Content.ReadAsStreamAsync(timeoutCts.Token);
			var extension = ResolvePreviewFileExtension(previewUrl, contentType);
			var filePath = Path.Combine(cacheDirectory, $"{cacheKey}{extension}");
			// File.Create overwrites any earlier image for the same key. The image is fully
			// written before the metadata, so metadata from this call never points at a
			// half-written image.
			await using (var fileStream = File.Create(filePath))
			{
				await previewStream.CopyToAsync(fileStream, timeoutCts.Token);
			}

			// FilePath is absolute, so callers read the image directly from the cache directory.
			var metadata = new DesignSitePreviewCacheMetadata
			{
				FilePath = filePath,
				ContentType = contentType,
				CacheControl = ReadHeader(upstreamResponse, "Cache-Control"),
				ETag = ReadHeader(upstreamResponse, "ETag"),
				LastModified = ReadHeader(upstreamResponse, "Last-Modified"),
				Expires = ReadHeader(upstreamResponse, "Expires"),
				CachedAtUtc = DateTimeOffset.UtcNow,
			};

			// Lookups and cleanup both look for this metadata file. Without it, the image is never
			// served from the cache.
			await File.WriteAllTextAsync(
				metadataPath,
				JsonSerializer.Serialize(metadata, DesignSiteJsonOptions),
				timeoutCts.Token);

			return metadata.ToResult();
		}
		catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested)
		{
			throw new BusinessException(
				"PCode.Project.DesignSite.UpstreamTimeout",
				"Design site upstream timed out before the preview image was available.",
				logLevel: LogLevel.Warning);
		}
		catch (HttpRequestException ex)
		{
			throw new BusinessException(
				"PCode.Project.DesignSite.UpstreamFailure",
				$"Design site upstream request failed: {ex.Message}",
				logLevel: LogLevel.Warning);
		}
	}

	private async Task<DesignSiteCatalogFetchResult> FetchDesignSiteCatalogAsync(CancellationToken cancellationToken)
	{
		using var request = new HttpRequestMessage(HttpMethod.Get, DesignSiteCatalogUri);
		request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

		using var timeoutCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
		timeoutCts.CancelAfter(DesignSiteProxyTimeout);

		try
		{
			var client = _httpClientFactory.CreateClient(DesignSiteProxyClientName);
			using var upstreamResponse = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, timeoutCts.Token);
			if (!upstreamResponse.IsSuccessStatusCode)
			{
				ThrowDesignSiteUpstreamFailure(
					upstreamResponse.StatusCode,
					"PCode.Project.DesignSite.UpstreamFailure",
					"Design site upstream catalog request failed.");
			}

			await using var responseStream = await upstreamResponse.Content.ReadAsStreamAsync(timeoutCts.Token);
			// The whole catalog is parsed into a JsonDocument that is disposed when this method
			// returns. BuildCatalogDto must therefore copy out every value it needs.
			using var document = await JsonDocument.ParseAsync(responseStream, cancellationToken: timeoutCts.Token);

			// Business errors raised while parsing entries are not caught here. One bad entry
			// therefore fails the whole catalog request.
			var payload = BuildCatalogDto(document.RootElement, upstreamResponse);
			return new DesignSiteCatalogFetchResult(payload);
		}
		catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested)
		{
			throw new BusinessException(
				"PCode.Project.DesignSite.UpstreamTimeout",
				"Design site upstream timed out before the catalog payload was available.",
				logLevel: LogLevel.Warning);
		}
		catch (JsonException)
		{
			// Malformed JSON becomes an InvalidPayload business error, and the JsonException
			// details are dropped.
			throw new BusinessException(
				"PCode.Project.DesignSite.InvalidPayload",
				"Design site upstream returned invalid JSON.",
				logLevel: LogLevel.Warning);
		}
		catch (HttpRequestException ex)
		{
			throw new BusinessException(
				"PCode.Project.DesignSite.UpstreamFailure",
				$"Design site upstream request failed: {ex.Message}",
				logLevel: LogLevel.Warning);
		}
	}

	private ProjectDesignSiteIndexDto BuildCatalogDto(JsonElement root, HttpResponseMessage upstreamResponse)
	{
		var entriesElement = TryGetEntriesElement(root);
		// The located element must be an array. For example, an 'entries' property holding an
		// object is rejected rather than searched further.
		if (entriesElement is null || entriesElement.Value.ValueKind != JsonValueKind.Array)
		{
			throw new BusinessException(
				"PCode.Project.DesignSite.InvalidPayload",
				"Design site upstream catalog JSON does not contain an entries array.",
				logLevel: LogLevel.Warning);
		}

		var entries = new List<ProjectDesignSiteIndexEntryDto>();
		foreach (var entryElement in entriesElement.Value.EnumerateArray())
		{
			// Entries are parsed in catalog order and none are skipped. Each must pass
			// ParseCatalogEntry or the whole call throws.
			entries.Add(ParseCatalogEntry(entryElement));
		}

		// sourceStatus defaults to 'ready' when it is absent or not a string. EntryCount always
		// equals the length of the parsed list.
		return new ProjectDesignSiteIndexDto
		{
			CatalogUrl = DesignSiteCatalogUri.ToString(),
			SourceStatus = ReadOptionalString(root, "sourceStatus") ?? "ready",
			EntryCount = entries.Count,
			Entries = entries,
			CacheControl = ReadHeader(upstreamResponse, "Cache-Control"),
			ETag = ReadHeader(upstreamResponse, "ETag"),
			LastModified = ReadHeader(upstreamResponse, "Last-Modified"),
			Expires = ReadHeader(upstreamResponse, "Expires"),
		};
	}

	private ProjectDesignSiteIndexEntryDto ParseCatalogEntry(JsonElement entryElement)
	{
		// Each fallback chain stops at the first string property present, even an empty one,
		// because ReadOptionalString returns null only when the value is absent. An empty slug
		// then fails the safety check.
		var slug = ReadOptionalString(entryElement, "slug")
			?? ReadOptionalString(entryElement, "sourceKey")
			?? throw new BusinessException(
				"PCode.Project.DesignSite.InvalidPayload",
				"Design site catalog entry is missing a slug.",
				logLevel: LogLevel.Warning);

		// Catalog slugs must pass the same pattern as request slugs, so a client can later address
		// every entry.
		if (!IsSafeDesignSiteSlug(slug))
		{
			throw new BusinessException(
				"PCode.Project.DesignSite.InvalidPayload",
				$"Design site catalog entry '{slug}' contains an unsafe slug.",
				logLevel: LogLevel.Warning);
		}

		// Without a title, the slug is start-cased, so 'dark-mode_ui' gives 'Dark Mode Ui'.
		var title = ReadOptionalString(entryElement, "title")
			?? ReadOptionalString(entryElement, "readmeTitle")
			?? StartCase(slug);

		var summary = ReadOptionalString(entryElement, "summary")
			?? ReadOptionalString(entryElement, "description")
			?? string.Empty;

		// The defaults follow the '/designs/<slug>/' layout and are resolved against the base URI
		// like any other site-rooted path.
		var detailUrl = ResolveCatalogUrl(
			ReadOptionalString(entryElement, "detailUrl")
				?? ReadOptionalString(entryElement, "url")
				?? $"/designs/{Uri.EscapeDataString(slug)}/");

		var designDownloadUrl = ResolveCatalogUrl(
			ReadOptionalString(entryElement, "designDownloadUrl")
				?? ReadOptionalString(entryElement, "designUrl")
				?? ReadOptionalString(entryElement, "downloadUrl")
				?? $"/designs/{Uri.EscapeDataString(slug)}/DESIGN.md");

		// The light preview is required. The lookup order is previewLightImageUrl, then the nested
		// preview object, then previewImageUrl.
		var previewLightImageUrl = ResolveCatalogUrl(
			ReadOptionalString(entryElement, "previewLightImageUrl")
				?? ReadNestedPreviewUrl(entryElement, "light")
				?? ReadOptionalString(entryElement, "previewImageUrl")
				?? throw new BusinessException(
					"PCode.Project.DesignSite.InvalidPayload",
					$"Design site catalog entry '{slug}' is missing a light preview URL.",
					logLevel: LogLevel.Warning));

		// The dark preview falls back to the already resolved light URL. Being absolute, that URL
		// passes through a second resolution unchanged.
		var previewDarkImageUrl = ResolveCatalogUrl(
			ReadOptionalString(entryElement, "previewDarkImageUrl")
				?? ReadNestedPreviewUrl(entryElement, "dark")
				?? previewLightImageUrl);

		return new ProjectDesignSiteIndexEntryDto
		{
			Slug = slug,
			Title = title,
			Summary = summary,
			DetailUrl = detailUrl,
			DesignDownloadUrl = designDownloadUrl,
			PreviewLightImageUrl = previewLightImageUrl,
			PreviewDarkImageUrl = previewDarkImageUrl,
		};
	}

	/// <summary>
	/// Lookup order is a root array, then 'entries', 'catalog' and 'items', then the first
	/// array-valued property. A named property is returned even if it is not an array, which ends
	/// the search.
	/// </summary>
	private static JsonElement? TryGetEntriesElement(JsonElement root)
	{
		if (root.ValueKind == JsonValueKind.Array)
		{
			return root;
		}

		if (root.ValueKind != JsonValueKind.Object)
		{
			return null;
		}

		if (root.TryGetProperty("entries", out var entriesElement))
		{
			return entriesElement;
		}

		if (root.TryGetProperty("catalog", out var catalogElement))
		{
			return catalogElement;
		}

		if (root.TryGetProperty("items", out var itemsElement))
		{
			return itemsElement;
		}

		// As a last resort, the first array in document order is used, whatever its name.
		foreach (var property in root.EnumerateObject())
		{
			if (property.Value.ValueKind == JsonValueKind.Array)
			{
				return property.Value;
			}
		}

		return null;
	}

	private static ProjectDesignSiteIndexEntryDto? FindDesignSiteEntry(ProjectDesignSiteIndexDto catalog, string slug)
	{
		// The slug match is case-sensitive and returns the first of any duplicate entries.
		return catalog.Entries.FirstOrDefault(entry => string.Equals(entry.Slug, slug, StringComparison.Ordinal));
	}

	private static string NormalizeDesignSiteSlug(string? slug)
	{
		// Null becomes empty and fails the check. Surrounding whitespace is trimmed before
		// matching.
		var normalizedSlug = slug?.Trim() ?? string.Empty;
		if (!IsSafeDesignSiteSlug(normalizedSlug))
		{
			throw new BusinessException(
				"PCode.Project.DesignSite.InvalidSlug",
				"Design site slug must be a single safe path segment from the bounded catalog.",
				logLevel: LogLevel.Warning);
		}

		return normalizedSlug;
	}

	private static bool IsSafeDesignSiteSlug(string slug)
	{
		return !string.IsNullOrWhiteSpace(slug) && SafeDesignSiteSlugRegex.IsMatch(slug);
	}

	private static string NormalizePreviewTheme(string? theme)
	{
		var normalized = string.IsNullOrWhiteSpace(theme) ? "light" : theme.Trim().ToLowerInvariant();
		if (normalized is not ("light" or "dark"))
		{
			throw new BusinessException(
				"PCode.Project.DesignSite.InvalidPreviewTheme",
				"Preview theme must be either 'light' or 'dark'.",
				logLevel: LogLevel.Warning);
		}

		return normalized;
	}

	private static void ThrowDesignSiteUpstreamFailure(
		System.Net.HttpStatusCode statusCode,
		string notFoundErrorCode,
		string notFoundMessage)
	{
		// A 404 maps to the caller's code and message, such as EntryUnavailable for a design. Any
		// other failure status, such as 503, becomes UpstreamFailure quoting the numeric code.
		if (statusCode == System.Net.HttpStatusCode.NotFound)
		{
			throw new BusinessException(
				notFoundErrorCode,
				notFoundMessage,
				logLevel: LogLevel.Warning);
		}

		throw new BusinessException(
			"PCode.Project.DesignSite.UpstreamFailure",
			$"Design site upstream returned HTTP {(int)statusCode}.",
			logLevel: LogLevel.Warning);
	}

	private string ResolveCatalogUrl(string value)
	{
		var trimmed = value.Trim();
		// A leading slash is stripped and the rest resolved against the base, so site-rooted paths
		// stay under the base path: '/designs/a/' under base path '/sub/' becomes
		// '/sub/designs/a/'.
		if (trimmed.StartsWith("/", StringComparison.Ordinal))
		{
			return new Uri(DesignSiteBaseUri, trimmed.Substring(1)).ToString();
		}

		// Absolute URLs are used as given, whatever their host.
		if (Uri.TryCreate(trimmed, UriKind.Absolute, out var absoluteUri))
		{
			return absoluteUri.ToString();
		}

		// Anything else is treated as relative to the base URI.
		return new Uri(DesignSiteBaseUri, trimmed).ToString();
	}

	private static string? ReadOptionalString(JsonElement element, string propertyName)
	{
		// Returns null when the element is not an object, the property is absent, or the value is
		// not a string. Present strings are trimmed, so whitespace-only values become empty, not
		// null.
		if (element.ValueKind != JsonValueKind.Object || !element.TryGetProperty(propertyName, out var property))
		{
			return null;
		}

		return property.ValueKind == JsonValueKind.String
			? property.GetString()?.Trim()
			: null;
	}

	private static string? ReadNestedPreviewUrl(JsonElement entryElement, string theme)
	{
		// Recognized shapes inside 'preview' are a '<theme>Url' string, or a '<theme>' object
		// holding 'imageUrl' or else 'url'. For the theme 'dark', the first key tried is
		// 'darkUrl'.
		if (!entryElement.TryGetProperty("preview", out var previewElement) || previewElement.ValueKind != JsonValueKind.Object)
		{
			return null;
		}
		if (previewElement.TryGetProperty($"{theme}Url", out var direct) && direct.ValueKind == JsonValueKind.String)
		{
			return direct.GetString()?.Trim();
		}
		if (previewElement.TryGetProperty(theme, out var nested) && nested.ValueKind == JsonValueKind.Object)
		{
			if (nested.TryGetProperty("imageUrl", out var imageUrl) && imageUrl.ValueKind == JsonValueKind.String)
			{
				return imageUrl.GetString()?.Trim();
			}

			if (nested.TryGetProperty("url", out var url) && url.ValueKind == JsonValueKind.String)
			{
				return url.GetString()?.Trim();
			}
		}

		return null;
	}

	private static string? ReadHeader(HttpResponseMessage response, string headerName)
	{
		// Response headers are checked first, then content headers, which is where Last-Modified
		// and Expires live. Multiple values are joined with commas, and an absent header gives
		// null.
		if (response.Headers.TryGetValues(headerName, out var values))
		{
			return string.Join(",", values);
		}
		if (response.Content.Headers.TryGetValues(headerName, out var contentValues))
		{
			return string.Join(",", contentValues);
		}

		return null;
	}

	private static string ResolvePreviewFileExtension(string previewUrl, string contentType)
	{
		var uri = new Uri(previewUrl);
		// The URL path's extension wins when it is at most 8 characters including the dot, such as
		// '.webp'. Otherwise the content type picks the extension, and unknown image types get
		// '.img'. The query string is not part of AbsolutePath, so it never affects the choice.
		var pathExtension = Path.GetExtension(uri.AbsolutePath);
		if (!string.IsNullOrWhiteSpace(pathExtension) && pathExtension.Length <= 8)
		{
			return pathExtension;
		}

		return contentType.ToLowerInvariant() switch
		{
			"image/png" => ".png",
			"image/jpeg" => ".jpg",
			"image/webp" => ".webp",
			"image/gif" => ".gif",
			"image/svg+xml" => ".svg",
			_ => ".img",
		};
	}

	private static string ComputePreviewCacheKey(string slug, string theme, string previewUrl)
	{
		// Because the URL is part of the key, a changed upstream image URL yields a new key. The
		// old entry stays until cleanup expires it.
		var combined = $"{slug}|{theme}|{previewUrl}";
		var hashBytes = SHA256.HashData(Encoding.UTF8.GetBytes(combined));
		return Convert.ToHexString(hashBytes).ToLowerInvariant();
	}

	private static async Task<ProjectDesignSitePreviewResultDto?> TryGetCachedPreviewAsync(string metadataPath, CancellationToken cancellationToken)
	{
		// A miss is any of: no metadata file, unreadable or unparsable JSON, a blank or missing
		// image path, or an age over 24 hours. Misses return null so the caller refetches, and
		// stale files are left for cleanup.
		if (!File.Exists(metadataPath))
		{
			return null;
		}

		try
		{
			var raw = await File.ReadAllTextAsync(metadataPath, cancellationToken);
			var metadata = JsonSerializer.Deserialize<DesignSitePreviewCacheMetadata>(raw, DesignSiteJsonOptions);
			if (metadata is null || string.IsNullOrWhiteSpace(metadata.FilePath) || !File.Exists(metadata.FilePath))
			{
				return null;
			}

			// For example, an entry cached 25 hours ago fails this check and is refetched.
			if (metadata.CachedAtUtc + PreviewCacheTtl < DateTimeOffset.UtcNow)
			{
				return null;
			}

			return metadata.ToResult();
		}
		catch
		{
			return null;
		}
	}

	private static async Task CleanupPreviewCacheAsync(string cacheDirectory, CancellationToken cancellationToken)
	{
		// A cheap check made without the semaphore and repeated under it, so concurrent requests
		// in the same interval skip the sweep.
		if (_lastPreviewCacheCleanupUtc + PreviewCleanupInterval > DateTimeOffset.UtcNow)
		{
			return;
		}

		// A zero timeout never waits: if another sweep holds the semaphore, this call returns at
		// once.
		if (!await PreviewCacheCleanupSemaphore.WaitAsync(0, cancellationToken))
		{
			return;
		}

		try
		{
			if (_lastPreviewCacheCleanupUtc + PreviewCleanupInterval > DateTimeOffset.UtcNow)
			{
				return;
			}

			var metadataFiles = Directory.Exists(cacheDirectory)
				? Directory.EnumerateFiles(cacheDirectory, "*.json", SearchOption.TopDirectoryOnly).ToList()
				: new List<string>();

			var metadataEntries = new List<DesignSitePreviewCacheMetadata>();
			var expirationCutoff = DateTimeOffset.UtcNow - PreviewCacheTtl;

			foreach (var metadataFile in metadataFiles)
			{
				DesignSitePreviewCacheMetadata? metadata = null;
				try
				{
					var raw = await File.ReadAllTextAsync(metadataFile, cancellationToken);
					metadata = JsonSerializer.Deserialize<DesignSitePreviewCacheMetadata>(raw, DesignSiteJsonOptions);
				}
				catch
				{
					// Ignore corrupt cache files and remove them below.
				}

				// Unreadable, path-less or expired metadata is deleted together with any image it
				// names.
				if (metadata is null || string.IsNullOrWhiteSpace(metadata.FilePath) || metadata.CachedAtUtc < expirationCutoff)
				{
					DeletePreviewCacheArtifacts(metadataFile, metadata?.FilePath);
					continue;
				}

				// Metadata whose image is gone is removed so that lookups stop finding it.
				if (!File.Exists(metadata.FilePath))
				{
					DeletePreviewCacheArtifacts(metadataFile, metadata.FilePath);
					continue;
				}

				metadataEntries.Add(metadata);
			}

			// Count cap: with 175 valid entries, the 15 oldest by CachedAtUtc are deleted, leaving
			// 160.
			if (metadataEntries.Count > PreviewCacheMaxFiles)
			{
				foreach (var stale in metadataEntries
					.OrderBy(item => item.CachedAtUtc)
					.Take(metadataEntries.Count - PreviewCacheMaxFiles))
				{
					// The metadata name is rebuilt by swapping the image path's extension. This
					// matches because both files share the cache key as their base name.
					var metadataFile = Path.ChangeExtension(stale.FilePath, ".json");
					DeletePreviewCacheArtifacts(metadataFile, stale.FilePath);
				}
			}

			// Set only when the sweep finishes. If the sweep throws, the semaphore is still
			// released and the next request tries again.
			_lastPreviewCacheCleanupUtc = DateTimeOffset.UtcNow;
		}
		finally
		{
			PreviewCacheCleanupSemaphore.Release();
		}
	}

	private static void DeletePreviewCacheArtifacts(string metadataPath, string? filePath)
	{
		// Each delete is attempted on its own and its errors are swallowed. A locked image
		// therefore does not keep its metadata alive, nor the reverse.
		try
		{
			if (File.Exists(metadataPath))
			{
				File.Delete(metadataPath);
			}
		}
		catch
		{
		}

		if (string.IsNullOrWhiteSpace(filePath))
		{
			return;
		}

		try
		{
			if (File.Exists(filePath))
			{
				File.Delete(filePath);
			}
		}
		catch
		{
		}
	}

	private static string StartCase(string value)
	{
		// Splits on dots, hyphens, underscores and spaces and drops empty parts. Only the first
		// letter of each part is upper-cased; the rest keeps its case.
		return string.Join(" ", value.Split(new[] { '.', '-', '_', ' ' }, StringSplitOptions.RemoveEmptyEntries)
			.Select(part => char.ToUpperInvariant(part[0]) + part[1..]));
	}

	/// <summary>
	/// Gets the managed MonoSpecs.yaml document for a project.
	/// </summary>
	public async Task<MonoSpecsManagementDto> GetMonoSpecsManagementAsync(Guid id)
	{
		var project = await RequireProjectAsync(id);
		return await _monoSpecsService.GetManagementDocumentAsync(project.Path);
	}

	/// <summary>
	/// Reloads the managed MonoSpecs.yaml document for a project.
	/// </summary>
	public async Task<MonoSpecsManagementDto> ReloadMonoSpecsAsync(Guid id)
	{
		var project = await RequireProjectAsync(id);
		var document = await _monoSpecsService.ReloadManagementDocumentAsync(project.Path);

		// Configuration reloads are independent of Git checkout state, but the cached
		// project-Git DTO still contains the previous MonoSpecs signals.
		var projectGitGrain = _grainFactory.GetProjectGitGrain(project.Id);
		await projectGitGrain.InvalidateAsync(reason: "monospecs_configuration_reloaded");

		return document;
	}

	/// <summary>
	/// Initializes the managed MonoSpecs.yaml document for a legacy or unmanaged project.
	/// </summary>
	public async Task<MonoSpecsManagementDto> InitializeMonoSpecsAsync(Guid id)
	{
		var project = await RequireProjectAsync(id);
		return await _monoSpecsService.InitializeManagementDocumentAsync(project.Path);
	}

	/// <summary>
	/// Saves the managed MonoSpecs.yaml document for a project.
	/// </summary>
	public async Task<MonoSpecsManagementDto> UpdateMonoSpecsManagementAsync(
		Guid id,
		UpdateMonoSpecsManagementRequestDto input)
	{
		ArgumentNullException.ThrowIfNull(input);

		var project = await RequireProjectAsync(id);
		// Validation runs before saving, so an invalid document is never written. The response is
		// re-read from disk rather than echoing the input.
		await _monoSpecsService.ValidateManagementDocumentAsync(project.Path, input);

		await _monoSpecsService.SaveManagementDocumentAsync(project.Path, input);
		return await _monoSpecsService.GetManagementDocumentAsync(project.Path);
	}

	/// <summary>
	/// Clones selected, configured MonoSpecs repositories into their effective management paths.
	/// </summary>
	public async Task<MonoSpecsCloneRepositoriesResponseDto> CloneMonoSpecsRepositoriesAsync(
		Guid id,
		MonoSpecsCloneRepositoriesRequestDto input,
		CancellationToken cancellationToken = default)
	{
		ArgumentNullException.ThrowIfNull(input);

		var project = await RequireProjectAsync(id);
		// Taken after the project lookup and released in finally. If another repository operation
		// holds the gate, this throws a conflict immediately instead of queuing.
		var gate = EnterMonoSpecsRepositoryGate(project.Id.Value);
		try
		{
			var document = await _monoSpecsService.GetManagementDocumentAsync(project.Path);
			var projectRoot = GetProjectRootFullPath(project.Path);
			var repositoryDirectory = GetRepositoryDirectoryFullPath(projectRoot, document.RepoDirectory);
			// Selection can throw a validation error for any bad path, which ends the request
			// before any clone runs.
			var candidates = SelectCloneCandidates(document, input, projectRoot, repositoryDirectory);
			var results = new List<MonoSpecsCloneRepositoryResultDto>();
			var attempted = false;

			foreach (var candidate in candidates)
			{
				var repository = candidate.Repository;
				// Skip reasons decided during selection, such as a missing URL or an optional
				// repository that was not requested, are reported without attempting a clone.
				if (candidate.SkipMessage is not null)
				{
					results.Add(CreateCloneResult(repository.Path, "skipped", candidate.SkipMessage));
					continue;
				}

				// Cancellation is checked only between repositories. A clone already running is
				// not interrupted from here, and each remaining repository without its own skip
				// reason is reported as skipped.
				if (cancellationToken.IsCancellationRequested)
				{
					results.Add(CreateCloneResult(
						repository.Path,
						"skipped",
						"The request was cancelled before this repository was processed."));
					continue;
				}

				attempted = true;
				results.Add(await CloneRepositoryAsync(repository, candidate.FullPath!));
			}

			// The project-Git grain is invalidated only when at least one clone was attempted,
			// whatever its outcome.
			if (attempted)
			{
				var projectGitGrain = _grainFactory.GetProjectGitGrain(project.Id);
				await projectGitGrain.InvalidateAsync(reason: "monospecs_repositories_cloned");
			}

			return new MonoSpecsCloneRepositoriesResponseDto { Results = results };
		}
		finally
		{
			gate.Release();
		}
	}

	/// <summary>
	/// Removes a configured MonoSpecs repository checkout without changing monospecs.yaml.
	/// </summary>
	public async Task<MonoSpecsRemoveCheckoutResponseDto> RemoveMonoSpecsRepositoryCheckoutAsync(
		Guid id,
		string path,
		bool force = false)
	{
		var project = await RequireProjectAsync(id);
		var gate = EnterMonoSpecsRepositoryGate(project.Id.Value);
		try
		{
			var document = await _monoSpecsService.GetManagementDocumentAsync(project.Path);
			var projectRoot = GetProjectRootFullPath(project.Path);
			var repositoryDirectory = GetRepositoryDirectoryFullPath(projectRoot, document.RepoDirectory);
			// The requested path must resolve inside the project and match a configured
			// repository. The match is made by full-path comparison, not by the raw string.
			var fullPath = ResolveConfiguredCheckoutPath(projectRoot, repositoryDirectory, path, "path");
			var repository = FindConfiguredRepository(document, projectRoot, fullPath, path, "path");

			// A missing checkout is a successful no-op with Removed false. The grain is not
			// invalidated in that case.
			if (!Directory.Exists(fullPath))
			{
				return new MonoSpecsRemoveCheckoutResponseDto
				{
					Path = repository.Path,
					Removed = false,
					Message = "The checkout does not exist, so nothing was removed."
				};
			}

			var result = await _gitService.RemoveRepositoryAsync(fullPath, force);
			var projectGitGrain = _grainFactory.GetProjectGitGrain(project.Id);
			// Invalidation happens before the outcome is examined, so the cached Git state is
			// refreshed even after a failed removal.
			await projectGitGrain.InvalidateAsync(reason: "monospecs_repository_checkout_removed");

			if (result.Success)
			{
				return new MonoSpecsRemoveCheckoutResponseDto
				{
					Path = repository.Path,
					Removed = true,
					Message = "The checkout was removed."
				};
			}

			// Refusals the user can act on, such as a dirty tree or unpushed commits, become a
			// conflict business error carrying the git message. Other failures surface as an
			// InvalidOperationException.
			if (result.FailureCode is GitFailureCode.InvalidRepository or
				GitFailureCode.WorkingTreeDirty or
				GitFailureCode.UnpushedCommits)
			{
				throw new BusinessException(
					"PCode.Project.MonoSpecsRepositoryConflict",
					result.ErrorMessage ?? "The checkout cannot be removed.",
					logLevel: LogLevel.Warning);
			}

			throw new InvalidOperationException(
				$"Failed to remove the checkout at '{repository.Path}': {result.ErrorMessage}");
		}
		finally
		{
			gate.Release();
		}
	}

	private static SemaphoreSlim EnterMonoSpecsRepositoryGate(Guid projectId)
	{
		// One semaphore per project id is created on first use and kept in the static dictionary.
		// Wait(0) tries to take it without blocking.
		var gate = MonoSpecsRepositoryOperationGates.GetOrAdd(projectId, _ => new SemaphoreSlim(1, 1));
		if (!gate.Wait(0))
		{
			throw new BusinessException(
				"PCode.Project.MonoSpecsRepositoryConflict",
				"Another MonoSpecs repository operation is already running for this project.",
				logLevel: LogLevel.Warning);
		}

		return gate;
	}

	private static List<MonoSpecsCloneCandidate> SelectCloneCandidates(
		MonoSpecsManagementDto document,
		MonoSpecsCloneRepositoriesRequestDto input,
		string projectRoot,
		string? repositoryDirectory)
	{
		var candidates = new List<MonoSpecsCloneCandidate>();
		var selectedPaths = input.Paths ?? new List<string>();

		// No explicit paths means 'everything missing'. Configured repositories that are already
		// valid Git checkouts are left out of the results entirely, and optional ones get a skip
		// entry unless IncludeOptional is set.
		if (selectedPaths.Count == 0)
		{
			for (var index = 0; index < document.Repositories.Count; index++)
			{
				var repository = document.Repositories[index];
				// Field names such as 'repositories[2].path' point validation errors at the
				// configured entry.
				var field = $"repositories[{index}].path";
				if (repository.IsValidGitRepo)
				{
					continue;
				}

				if (repository.Optional && !input.IncludeOptional)
				{
					candidates.Add(new MonoSpecsCloneCandidate(
						repository,
						"Optional repository was not requested. Set includeOptional to clone it.",
						null));
					continue;
				}

				candidates.Add(CreateCloneCandidate(repository, field, projectRoot, repositoryDirectory));
			}

			return candidates;
		}

		// Explicit paths are each resolved and matched to a configured repository. Neither the
		// IsValidGitRepo flag nor the Optional flag is consulted here, so an existing checkout
		// still reaches the git service and may come back as alreadyPresent.
		for (var index = 0; index < selectedPaths.Count; index++)
		{
			var field = $"paths[{index}]";
			var requestedPath = selectedPaths[index] ?? string.Empty;
			var fullPath = ResolveConfiguredCheckoutPath(projectRoot, repositoryDirectory, requestedPath, field);
			var repository = FindConfiguredRepository(document, projectRoot, fullPath, requestedPath, field);
			// Two requested strings that name the same repository, such as 'repos/a' and
			// './repos/a', resolve to one entry, so the repository is cloned once.
			if (candidates.Any(candidate => ReferenceEquals(candidate.Repository, repository)))
			{
				continue;
			}

			candidates.Add(CreateCloneCandidate(repository, field, projectRoot, repositoryDirectory));
		}

		return candidates;
	}

	private static MonoSpecsCloneCandidate CreateCloneCandidate(
		MonoSpecsManagementRepositoryDto repository,
		string field,
		string projectRoot,
		string? repositoryDirectory)
	{
		// A blank URL becomes a skip entry rather than an error. This is what lets
		// CloneRepositoryAsync rely on Url being non-null.
		if (string.IsNullOrWhiteSpace(repository.Url))
		{
			return new MonoSpecsCloneCandidate(
				repository,
				"Repository URL is missing, so it cannot be cloned.",
				null);
		}

		// The configured path is validated here, because the 'everything missing' mode reaches
		// this point without any earlier path check.
		var fullPath = ResolveConfiguredCheckoutPath(projectRoot, repositoryDirectory, repository.Path, field);
		return new MonoSpecsCloneCandidate(repository, null, fullPath);
	}

	private async Task<MonoSpecsCloneRepositoryResultDto> CloneRepositoryAsync(
		MonoSpecsManagementRepositoryDto repository,
		string fullPath)
	{
		var remoteUrl = repository.Url!.Trim();
		if (!Uri.TryCreate(remoteUrl, UriKind.Absolute, out var remoteUri) ||
			!AllowedCloneProtocols.Contains(remoteUri.Scheme, StringComparer.OrdinalIgnoreCase))
		{
			// remoteUri is null when parsing failed, which selects the 'must be an absolute URL'
			// wording.
			var message = remoteUri is null || !remoteUri.IsAbsoluteUri
				? "Repository URL must be an absolute URL with one of the allowed protocols: https, http, ssh, git."
				: $"Protocol '{remoteUri.Scheme}' is not allowed for clone. Allowed protocols: https, http, ssh, git.";
			return CreateCloneResult(repository.Path, "failed", message);
		}

		try
		{
			// The git service also receives the allowed scheme list alongside the URL and target
			// path.
			var result = await _gitService.EnsureClonedAsync(remoteUrl, fullPath, AllowedCloneProtocols);
			if (!result.Success)
			{
				return CreateCloneResult(
					repository.Path,
					"failed",
					result.ErrorMessage ?? "Clone failed.");
			}

			// The status strings clients see are 'skipped', 'failed', 'alreadyPresent' and
			// 'cloned'. Reusing an existing matching repository counts as success.
			return result.ReusedExistingRepository
				? CreateCloneResult(repository.Path, "alreadyPresent", "A matching repository is already present.")
				: CreateCloneResult(repository.Path, "cloned", "Repository cloned.");
		}
		catch (Exception ex) when (ex is not OperationCanceledException)
		{
			Logger.LogError(ex, "Failed to clone MonoSpecs repository {RepositoryPath}", repository.Path);
			// Unexpected exceptions keep their details in the server log, and the client gets only
			// a generic message. Cancellation is not caught.
			return CreateCloneResult(repository.Path, "failed", "Clone failed unexpectedly. See the server log.");
		}
	}

	private static MonoSpecsCloneRepositoryResultDto CreateCloneResult(string path, string status, string message)
	{
		return new MonoSpecsCloneRepositoryResultDto
		{
			Path = path,
			Status = status,
			Message = message
		};
	}

	private static MonoSpecsManagementRepositoryDto FindConfiguredRepository(
		MonoSpecsManagementDto document,
		string projectRoot,
		string requestedFullPath,
		string requestedPath,
		string field)
	{
		// Each configured path is expanded against the project root and compared using
		// PathComparison; the first match wins. A configured entry with a blank path expands to
		// null and never matches.
		var repository = document.Repositories.FirstOrDefault(candidate =>
			PathEquals(GetConfiguredFullPath(projectRoot, candidate.Path), requestedFullPath));
		if (repository is null)
		{
			throw CreateRepositoryValidationException(
				field,
				"MONOSPECS_REPOSITORY_NOT_CONFIGURED",
				$"Path '{requestedPath.Trim()}' does not match a repository configured in monospecs.yaml.");
		}

		return repository;
	}

	private static string ResolveConfiguredCheckoutPath(
		string projectRoot,
		string? repositoryDirectory,
		string path,
		string field)
	{
		// Checks run in this order: present, parseable, not the root, strictly inside the root,
		// not the repository directory itself, and no symbolic link leading out of the root.
		if (string.IsNullOrWhiteSpace(path))
		{
			throw CreateRepositoryValidationException(
				field,
				"MONOSPECS_REQUIRED_FIELD",
				"Repository path is required.");
		}

		string fullPath;
		try
		{
			// Non-null here because blank paths were rejected above. A rooted value is normalized
			// as is, and a relative one is joined to the root first.
			fullPath = GetConfiguredFullPath(projectRoot, path)!;
		}
		catch (ArgumentException)
		{
			// Path.GetFullPath throws ArgumentException for malformed paths. That case is reported
			// as a not-allowed path rather than as a server error.
			throw CreateRepositoryValidationException(
				field,
				"MONOSPECS_REPOSITORY_PATH_NOT_ALLOWED",
				"Repository path is not valid.");
		}

		if (PathEquals(fullPath, projectRoot))
		{
			throw CreateRepositoryValidationException(
				field,
				"MONOSPECS_REPOSITORY_PATH_NOT_ALLOWED",
				"The project root cannot be used as a repository path.");
		}

		// With root '/p', 'repos/a' becomes '/p/repos/a' and passes, while '../x' becomes '/x' and
		// is refused.
		if (!IsStrictDescendant(fullPath, projectRoot))
		{
			throw CreateRepositoryValidationException(
				field,
				"MONOSPECS_REPOSITORY_PATH_NOT_ALLOWED",
				"Repository path must be inside the project directory.");
		}

		// The repository directory itself is refused, but a path inside it, such as '<repos>/a',
		// passes.
		if (repositoryDirectory is not null && PathEquals(fullPath, repositoryDirectory))
		{
			throw CreateRepositoryValidationException(
				field,
				"MONOSPECS_REPOSITORY_PATH_NOT_ALLOWED",
				"The repository directory itself cannot be used as a repository path.");
		}

		EnsureNoLinkLeavesProjectRoot(projectRoot, fullPath, field);
		return fullPath;
	}

	private static void EnsureNoLinkLeavesProjectRoot(string projectRoot, string fullPath, string field)
	{
		// Walk relative to a symlink-resolved root (e.g. turning macOS /var into /private/var)
		// so a link that merely points back inside the project is not misread as an escape.
		var realRoot = ResolveRealRoot(projectRoot);
		var current = projectRoot;
		// For '/p/repos/a' this checks '/p/repos' and then '/p/repos/a'. A component that does not
		// exist yet reports no link target and passes, so checkouts still to be cloned are
		// allowed.
		foreach (var part in Path.GetRelativePath(projectRoot, fullPath).Split(Path.DirectorySeparatorChar))
		{
			current = Path.Combine(current, part);
			if (IsLinkLeavingRoot(current, projectRoot, realRoot))
			{
				throw CreateRepositoryValidationException(
					field,
					"MONOSPECS_REPOSITORY_PATH_NOT_ALLOWED",
					"A link in the repository path points outside the project directory.");
			}
		}
	}

	private static bool IsLinkLeavingRoot(string path, string projectRoot, string realRoot)
	{
		var info = new DirectoryInfo(path);
		if (info.LinkTarget is null)
		{
			return false;
		}

		// The link chain is followed to its final target. An unresolvable target counts as leaving
		// the root, while a target equal to or under either the lexical root or the resolved root
		// is accepted.
		var target = info.ResolveLinkTarget(true)?.FullName;
		return target is null ||
		       (!IsSameOrDescendant(target, projectRoot) && !IsSameOrDescendant(target, realRoot));
	}

	private static string ResolveRealRoot(string projectRoot)
	{
		var info = new DirectoryInfo(projectRoot);
		// The root is replaced by its final target only when the root directory is itself a link.
		// Otherwise, or if resolution yields nothing, it is returned unchanged.
		return (info.LinkTarget is null ? projectRoot : info.ResolveLinkTarget(true)?.FullName) ?? projectRoot;
	}

	private static string GetProjectRootFullPath(string projectPath)
	{
		// Trailing separators are trimmed so '/p/' and '/p' compare equal, and the descendant test
		// can append exactly one separator.
		return Path.TrimEndingDirectorySeparator(Path.GetFullPath(projectPath));
	}

	private static string? GetRepositoryDirectoryFullPath(string projectRoot, string? repoDirectory)
	{
		// Repository paths are resolved relative to the project root.
		return GetConfiguredFullPath(projectRoot, repoDirectory);
	}

	private static string? GetConfiguredFullPath(string projectRoot, string? path)
	{
		// A blank value means 'not configured' and yields null. The value is trimmed before use,
		// so ' repos ' becomes 'repos'.
		if (string.IsNullOrWhiteSpace(path))
		{
			return null;
		}

		var value = path.Trim();
		return Path.GetFullPath(Path.IsPathRooted(value) ? value : Path.Combine(projectRoot, value));
	}

	private static bool PathEquals(string? left, string? right)
	{
		// Null on either side compares as unequal, even null against null.
		return left is not null && right is not null &&
		       string.Equals(left, right, PathComparison);
	}

	private static bool IsStrictDescendant(string candidate, string root)
	{
		// With root '/p' the prefix is '/p/'. '/p/a' passes; '/p' and '/pa' do not, and '/p/'
		// itself fails the length test.
		var rootWithSeparator = Path.EndsInDirectorySeparator(root)
			? root
			: root + Path.DirectorySeparatorChar;
		return candidate.Length > rootWithSeparator.Length &&
		       candidate.StartsWith(rootWithSeparator, PathComparison);
	}

	private static bool IsSameOrDescendant(string candidate, string root)
	{
		return PathEquals(candidate, root) || IsStrictDescendant(candidate, root);
	}

	private static MonoSpecsManagementValidationException CreateRepositoryValidationException(
		string field,
		string code,
		string message)
	{
		// The code and message are copied into a single field error, so clients can attach it to
		// the offending input, such as 'paths[0]'.
		return new MonoSpecsManagementValidationException(
			message,
			code,
			new[]
			{
				new MonoSpecsManagementFieldErrorDto
				{
					Field = field,
					Code = code,
					Message = message,
				},
			});
	}

	/// <summary>
	/// Lists non-binary project files scoped to a platform-configured repository root
	/// or an effective MonoSpecs repository path in an MonoSpecs project.
	/// </summary>
	public async Task<ProjectTextFileListDto> GetTextFilesAsync(Guid id, string? path = null, CancellationToken cancellationToken = default)
	{
		var project = await RequireProjectAsync(id);
		// Cancellation is checked once after the lookup, because the listing call itself takes no
		// token and runs synchronously.
		cancellationToken.ThrowIfCancellationRequested();
		return _projectTextFileService.List(project.Path, path);
	}

	/// <summary>
	/// Lists local prompts and configurable workflow collections for an MonoSpecs project.
	/// </summary>
	public async Task<ProjectPromptLibraryDto> GetPromptLibraryAsync(Guid id, CancellationToken cancellationToken = default)
	{
		var project = await RequireProjectAsync(id);
		cancellationToken.ThrowIfCancellationRequested();
		return _projectPromptLibraryService.Read(project.Path);
	}

	/// <summary>
	/// Creates or rewrites a safe local prompt by file name.
	/// </summary>
	public async Task<ProjectPromptLibraryDto> SavePromptAsync(Guid id, string fileName, SaveProjectPromptRequestDto input, CancellationToken cancellationToken = default)
	{
		var project = await RequireProjectAsync(id);
		// The project lookup only supplies the root path. Any checks on the file name and content
		// are left to the prompt management service, which also receives the token.
		return await _projectPromptManagementService.SavePromptAsync(project.Path, fileName, input, cancellationToken);
	}

	/// <summary>
	/// Moves a safe local prompt to backup after its content hash is verified.
	/// </summary>
	public async Task<ProjectPromptLibraryDto> DeletePromptAsync(Guid id, string fileName, string expectedHash, CancellationToken cancellationToken = default)
	{
		var project = await RequireProjectAsync(id);
		return await _projectPromptManagementService.DeletePromptAsync(project.Path, fileName, expectedHash, cancellationToken);
	}

	/// <summary>
	/// Atomically replaces the project-level Prompt collection configuration.
	/// </summary>
	public async Task<ProjectPromptLibraryDto> SavePromptCollectionsAsync(Guid id, ReplaceProjectPromptCollectionsRequestDto input, CancellationToken cancellationToken = default)
	{
		var project = await RequireProjectAsync(id);
		return await _projectPromptManagementService.SaveCollectionsAsync(project.Path, input, cancellationToken);
	}

	/// <summary>
	/// Explicitly replaces the project's platform-managed standard prompts.
	/// </summary>
	public async Task<ProjectPromptLibraryDto> SyncPromptLibraryAsync(Guid id, CancellationToken cancellationToken = default)
	{
		var project = await RequireProjectAsync(id);
		return await _projectPromptManagementService.SyncAsync(project.Path, cancellationToken);
	}

	/// <summary>
	/// Gets standard words configured for an MonoSpecs project.
	/// </summary>
	public async Task<ProjectStandardWordsResponseDto> GetStandardWordsAsync(
		Guid id,
		bool refresh = false,
		CancellationToken cancellationToken = default)
	{
		var project = await RequireProjectAsync(id);
		// Both the raw id and the root path are handed to the store, and refresh is forwarded
		// unchanged.
		return await _projectStandardWordsStore.LoadAsync(id, project.Path, refresh, cancellationToken);
	}

	/// <summary>
	/// Loads project-level standard-word management configuration.
	/// </summary>
	public async Task<ProjectStandardWordsManagementDocumentDto> GetStandardWordsManagementAsync(
		Guid id,
		CancellationToken cancellationToken = default)
	{
		var project = await RequireProjectAsync(id);
		return await _projectStandardWordsStore.LoadManagementAsync(id, project.Path, cancellationToken);
	}

	/// <summary>
	/// Mutates project-level standard-word source references and invokes the reusable refresh core.
	/// </summary>
	public async Task<ProjectStandardWordsManagementDocumentDto> SaveStandardWordsManagementAsync(
		Guid id,
		SaveProjectStandardWordsManagementRequestDto input,
		CancellationToken cancellationToken = default)
	{
		var project = await RequireProjectAsync(id);
		return await _projectStandardWordsStore.SaveManagementAsync(id, project.Path, input, cancellationToken);
	}

	/// <summary>
	/// Resolves a launch URL for the current project inside VSCode Server.
	/// </summary>
	/// <param name="id">Project identifier.</param>
	/// <param name="currentInterfaceLanguage">Current interface language supplied by the frontend.</param>
	/// <param name="subPath">Optional sub-repository path; when valid, overrides MonoSpecs workspace resolution.</param>
	public async Task<VsCodeServerLaunchResponseDto> OpenInCodeServerAsync(Guid id, string? currentInterfaceLanguage = null, string? subPath = null)
	{
		var project = await RequireProjectAsync(id);

		// When subPath is provided, use it directly as the launch target
		string? overrideTarget;
		// Priority order is a valid sub-path, then a generated workspace for MonoSpecs projects,
		// then the project folder. An invalid sub-path throws rather than falling back.
		if (string.IsNullOrWhiteSpace(subPath))
		{
			overrideTarget = null;
		}
		else
		{
			overrideTarget = await ValidateSubPathAsync(project.Path, subPath.Trim());
		}

		if (overrideTarget is not null)
		{
			return await OpenResolvedPathInCodeServerAsync(overrideTarget, currentInterfaceLanguage);
		}

		// A detection failure counts as non-MonoSpecs, so the project then opens as a plain
		// folder.
		if (await IsMonoSpecsProjectAsync(project.Path))
		{
			var workspaceSettings = await _vsCodeServerSettingsService.GetResolvedSettingsAsync();
			// Checked before the workspace file is written, so a disabled server leaves nothing on
			// disk. CreateLaunchResponseContextAsync reads and checks the settings again.
			EnsureVsCodeServerEnabled(workspaceSettings);
			var workspacePath = await CreateWorkspaceFileAsync(
				project,
				id,
				"code-server");
			var launchContext = await CreateLaunchResponseContextAsync(currentInterfaceLanguage, new CodeServerLaunchTarget("workspace", workspacePath));
			return new VsCodeServerLaunchResponseDto
			{
				LaunchUrl = _vsCodeServerManager.BuildWorkspaceLaunchUrl(launchContext.Runtime, workspacePath, launchContext.Language),
				ConnectionToken = launchContext.Runtime.ConnectionToken,
				OpenMode = "workspace",
				Runtime = launchContext.RuntimeStatus,
				InstanceId = launchContext.Runtime.InstanceId,
				ExpiresAtUtc = launchContext.Runtime.ExpiresAtUtc
			};
		}

		return await OpenResolvedPathInCodeServerAsync(Path.GetFullPath(project.Path), currentInterfaceLanguage);
	}

	/// <summary>
	/// Resolves a launch URL for an existing local file or directory inside VSCode Server.
	/// </summary>
	public async Task<VsCodeServerLaunchResponseDto> OpenResolvedPathInCodeServerAsync(string resolvedPath, string? currentInterfaceLanguage = null)
	{
		var normalizedPath = Path.GetFullPath(resolvedPath);
		// A directory opens as a folder and an existing file as a file. Otherwise the target is
		// null, the launch context is still built, and the method ends with FileNotFoundException.
		var target = Directory.Exists(normalizedPath)
			? new CodeServerLaunchTarget("folder", normalizedPath)
			: File.Exists(normalizedPath)
				? new CodeServerLaunchTarget("file", normalizedPath)
				: null;
		var launchContext = await CreateLaunchResponseContextAsync(currentInterfaceLanguage, target);
		if (Directory.Exists(normalizedPath))
		{
			return BuildFolderLaunchResponse(launchContext, normalizedPath);
		}

		if (File.Exists(normalizedPath))
		{
			return new VsCodeServerLaunchResponseDto
			{
				LaunchUrl = _vsCodeServerManager.BuildFileLaunchUrl(launchContext.Runtime, normalizedPath, launchContext.Language),
				ConnectionToken = launchContext.Runtime.ConnectionToken,
				OpenMode = "file",
				Runtime = launchContext.RuntimeStatus,
				InstanceId = launchContext.Runtime.InstanceId,
				ExpiresAtUtc = launchContext.Runtime.ExpiresAtUtc
			};
		}

		throw new FileNotFoundException($"Code Server target path does not exist: {normalizedPath}", normalizedPath);
	}

	/// <summary>
	/// Builds the HTTP response for an already-resolved folder launch context.
	/// </summary>
	private VsCodeServerLaunchResponseDto BuildFolderLaunchResponse(VsCodeServerLaunchResponseContext launchContext, string folderPath)
	{
		// Normalized again so direct callers that pass a relative path still get a URL for an
		// absolute folder.
		var normalizedFolderPath = Path.GetFullPath(folderPath);
		var launchUrl = _vsCodeServerManager.BuildFolderLaunchUrl(launchContext.Runtime, normalizedFolderPath, launchContext.Language);
		return new VsCodeServerLaunchResponseDto
		{
			LaunchUrl = launchUrl,
			ConnectionToken = launchContext.Runtime.ConnectionToken,
			OpenMode = "folder",
			Runtime = launchContext.RuntimeStatus,
			InstanceId = launchContext.Runtime.InstanceId,
			ExpiresAtUtc = launchContext.Runtime.ExpiresAtUtc
		};
	}

	/// <summary>
	/// Verifies VSCode Server is enabled for the resolved settings.
	/// </summary>
	/// <param name="settings">Resolved VSCode Server settings.</param>
	private static void EnsureVsCodeServerEnabled(VsCodeServerResolvedSettings settings)
	{
		if (!settings.Enabled)
		{
			throw new BusinessException(
				"PCode.VsCodeServer.Disabled",
				"VSCode Server is disabled.",
				logLevel: LogLevel.Warning);
		}
	}

	/// <summary>
	/// Creates a launch context and normalized launch language for HTTP response assembly.
	/// </summary>
	/// <param name="currentInterfaceLanguage">Current interface language supplied by the frontend.</param>
	private async Task<VsCodeServerLaunchResponseContext> CreateLaunchResponseContextAsync(string? currentInterfaceLanguage, CodeServerLaunchTarget? target = null)
	{
		var settings = await _vsCodeServerSettingsService.GetResolvedSettingsAsync();
		EnsureVsCodeServerEnabled(settings);

		// Steps run in this order: settings, enabled check, launch context for the target, runtime
		// snapshot, runtime description, launch language. The runtime status combines the snapshot
		// and the description.
		var launchContext = await _vsCodeServerManager.BuildLaunchContextAsync(settings, target);
		var runtime = await _vsCodeServerManager.GetRuntimeSnapshotAsync();
		var runtimeDescriptor = _vsCodeServerManager.Describe(settings);
		// Both the configured language and the frontend's current language go to the settings
		// service, which picks the launch language.
		var language = _vsCodeServerSettingsService.ResolveLaunchLanguage(settings.Language, currentInterfaceLanguage);
		return new VsCodeServerLaunchResponseContext(
			launchContext,
			language,
			VsCodeServerSettingsService.MapRuntime(runtime, runtimeDescriptor));
	}

	private async Task<bool> IsMonoSpecsProjectAsync(string projectPath)
	{
		try
		{
			var config = await _monoSpecsService.GetConfigAsync(projectPath);
			return config.IsMonoSpecs;
		}
		catch
		{
			return false;
		}
	}

	private async Task<string> CreateWorkspaceFileAsync(DomainServices.Project project, Guid projectId,
		string implementationId)
	{
		var workspaceFolders = await ResolveWorkspaceFoldersAsync(project.Path);
		if (workspaceFolders.Count == 0)
		{
			throw new BusinessException(
				"PCode.VsCodeServer.Unavailable",
				"VSCode Server workspace could not be created because no valid repository paths were found.",
				logLevel: LogLevel.Warning);
		}

		var workspaceDirectory = VsCodeServerRuntimePathHelper.ResolveWorkspaceDirectory(_configuration, implementationId);
		Directory.CreateDirectory(workspaceDirectory);

		// Named by the project id in 'N' format, 32 hex digits, so each launch overwrites the same
		// file for that project.
		var workspaceFilePath = Path.Combine(workspaceDirectory, $"{projectId:N}.code-workspace");
		// The document holds only a 'folders' array of absolute paths and is written with
		// indentation.
		var workspaceDocument = new
		{
			folders = workspaceFolders.Select(path => new { path }).ToArray()
		};

		await File.WriteAllTextAsync(workspaceFilePath,
			JsonSerializer.Serialize(workspaceDocument, new JsonSerializerOptions { WriteIndented = true }));

		return workspaceFilePath;
	}

	private async Task<List<string>> ResolveWorkspaceFoldersAsync(string projectPath)
	{
		var orderedPaths = new List<string>();
		// Dedupe ignores case on every platform and keeps first-seen order, so the project root
		// stays first.
		var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

		void AddPath(string path)
		{
			var normalizedPath = Path.GetFullPath(path);
			if (seen.Add(normalizedPath))
			{
				orderedPaths.Add(normalizedPath);
			}
		}

		AddPath(projectPath);

		List<RepositoryInfoDto> repositories;
		try
		{
			repositories = await _monoSpecsService.GetSubRepositoriesAsync(projectPath);
		}
		catch (Exception ex)
		{
			// If the repository list cannot be read, the workspace holds only the project root.
			Logger.LogWarning(ex,
				"MonoSpecs repositories unavailable for {ProjectPath}; falling back to project root only.",
				projectPath);
			return orderedPaths;
		}

		foreach (var repository in repositories)
		{
			var repoPath = repository.Path?.Trim();
			// Blank and '.' entries name the project root, which is already added.
			if (string.IsNullOrWhiteSpace(repoPath) || repoPath == ".")
			{
				continue;
			}

			try
			{
				// Each path must pass the sub-path check. A failure of that check skips the
				// repository with a warning, while any other exception propagates.
				var resolvedPath = await ValidateSubPathAsync(projectPath, repoPath);
				AddPath(resolvedPath);
			}
			catch (Exception ex) when (ex is ArgumentException or UnauthorizedAccessException or DirectoryNotFoundException)
			{
				Logger.LogWarning(ex,
					"Skipping unresolved MonoSpecs repository path {RepositoryPath} while building Code Server workspace for {ProjectPath}.",
					repoPath,
					projectPath);
			}
		}

		return orderedPaths;
	}

	/// <summary>
	/// Catalog payload fetched from the upstream design site.
	/// </summary>
	private sealed record DesignSiteCatalogFetchResult(ProjectDesignSiteIndexDto Payload);

	/// <summary>
	/// Metadata stored beside a cached preview image.
	/// </summary>
	private sealed class DesignSitePreviewCacheMetadata
	{
		/// <summary>
		/// Absolute path of the cached image. A blank value makes lookups and cleanup treat the
		/// entry as invalid.
		/// </summary>
		public string FilePath { get; set; } = string.Empty;

		/// <summary>
		/// Used only if a metadata file omits the type; writes always store the upstream image
		/// type.
		/// </summary>
		public string ContentType { get; set; } = "application/octet-stream";

		public string? CacheControl { get; set; }

		public string? ETag { get; set; }

		public string? LastModified { get; set; }

		public string? Expires { get; set; }

		/// <summary>
		/// Drives both the 24-hour expiry and the oldest-first trimming. It is not copied into the
		/// result.
		/// </summary>
		public DateTimeOffset CachedAtUtc { get; set; }

		public ProjectDesignSitePreviewResultDto ToResult()
		{
			return new ProjectDesignSitePreviewResultDto
			{
				FilePath = FilePath,
				ContentType = ContentType,
				CacheControl = CacheControl,
				ETag = ETag,
				LastModified = LastModified,
				Expires = Expires,
			};
		}
	}

	/// <summary>
	/// One selected repository and why it can be skipped, if it can.
	/// </summary>
	private sealed record MonoSpecsCloneCandidate(
		MonoSpecsManagementRepositoryDto Repository,
		string? SkipMessage,
		string? FullPath);

	/// <summary>
	/// Resolved launch state returned while building the API response.
	/// </summary>
	private sealed record VsCodeServerLaunchResponseContext(
		VsCodeServerLaunchContext Runtime,
		string Language,
		VsCodeServerRuntimeStatusDto RuntimeStatus);
}

using Microsoft.Extensions.Configuration;
using CalsaBex.Application.Contracts.Configuration;
using CalsaBex.ClaudeHelper.Prompts.Configuration;
using CalsaBex.Data.EntityFrameworkCore;
using CalsaBex.DebugData.Options;
using CalsaBex.MessageStorage.Options;
using CalsaBex.HeroExecutionStatistics.Options;
using CalsaBex.HeroHistoryStorage.Options;
using CalsaBex.Application.Options;
using CalsaBex.DomainServices.Options;

namespace CalsaBex.Web.Configuration;

/// <summary>
/// Root application configuration model corresponding to appsettings.json structure
/// </summary>
public class AppSettingsConfiguration
{
    /// <summary>
    /// Logging configuration
    /// </summary>
    public LoggingConfiguration Logging { get; set; } = null!;

    /// <summary>
    /// Serilog configuration
    /// </summary>
    public SerilogConfiguration Serilog { get; set; } = null!;

    /// <summary>
    /// Allowed hosts configuration
    /// </summary>
    public string AllowedHosts { get; set; } = null!;

    /// <summary>
    /// Kestrel server configuration
    /// </summary>
    public KestrelConfiguration Kestrel { get; set; } = null!;

    /// <summary>
    /// Startup banner display configuration
    /// </summary>
    public StartupBannerConfiguration StartupBanner { get; set; } = null!;

    /// <summary>
    /// Application level configuration
    /// </summary>
    public AppConfiguration App { get; set; } = null!;

    /// <summary>
    /// Data directory path (used for Orleans storage)
    /// </summary>
    public string DataDir { get; set; } = null!;

    /// <summary>
    /// Connection strings configuration
    /// </summary>
    public ConnectionStringsConfiguration ConnectionStrings { get; set; } = null!;

    /// <summary>
    /// Database configuration
    /// </summary>
    public DatabaseOptions Database { get; set; } = null!;

    /// <summary>
    /// Orleans configuration
    /// </summary>
    public OrleansConfiguration Orleans { get; set; } = null!;

    /// <summary>
    /// Claude Code configuration
    /// </summary>
    public ClaudeCodeConfiguration ClaudeCode { get; set; } = null!;

    /// <summary>
    /// AI Provider configuration
    /// </summary>
    public AIProviderConfiguration AI { get; set; } = null!;

    /// <summary>
    /// Session concurrency configuration
    /// </summary>
    public SessionConcurrencyOptions SessionConcurrency { get; set; } = null!;

    /// <summary>
    /// Workspace configuration (CalsaBex-managed Git workspace)
    /// </summary>
    public WorkspaceOptions Workspace { get; set; } = null!;

    /// <summary>
    /// License configuration
    /// </summary>
    public LicenseOptions License { get; set; } = null!;

    /// <summary>
    /// Container configuration
    /// </summary>
    public ContainerOptions Container { get; set; } = null!;

    /// <summary>
    /// Community configuration
    /// </summary>
    public CommunityConfiguration Community { get; set; } = null!;

    /// <summary>
    /// Feedback configuration
    /// </summary>
    public FeedbackConfiguration Feedback { get; set; } = null!;

    /// <summary>
    /// Prompt templates configuration
    /// </summary>
    public PromptOptions Prompts { get; set; } = null!;

    /// <summary>
    /// Debug database configuration for SignalR debug data persistence
    /// </summary>
    public DebugDatabaseOptions DebugDatabase { get; set; } = null!;

    /// <summary>
    /// Message storage configuration
    /// </summary>
    public MessageStorageOptions MessageStorage { get; set; } = null!;

    /// <summary>
    /// Hero execution statistics configuration
    /// </summary>
    public HeroExecutionStatisticsOptions HeroExecutionStatistics { get; set; } = null!;

    /// <summary>
    /// Hero history storage configuration
    /// </summary>
    public HeroHistoryStorageOptions HeroHistoryStorage { get; set; } = null!;
}

/// <summary>
/// Logging configuration
/// </summary>
public class LoggingConfiguration
{
    /// <summary>
    /// Log level configuration
    /// </summary>
    public LogLevelConfiguration LogLevel { get; set; } = null!;
}

/// <summary>
/// Log level configuration
/// </summary>
public class LogLevelConfiguration
{
    /// <summary>
    /// Default log level
    /// </summary>
    public string Default { get; set; } = null!;

    /// <summary>
    /// Microsoft.AspNetCore log level
    /// </summary>
    public string Microsoft_AspNetCore { get; set; } = null!;
}

/// <summary>
/// Serilog configuration
/// </summary>
public class SerilogConfiguration
{
    /// <summary>
    /// Minimum log level
    /// </summary>
    public string MinimumLevel { get; set; } = null!;

    /// <summary>
    /// Log level overrides for specific namespaces
    /// </summary>
    public Dictionary<string, string> MinimumLevelOverride { get; set; } = null!;
}

/// <summary>
/// Kestrel server configuration
/// </summary>
public class KestrelConfiguration
{
    /// <summary>
    /// Endpoint configurations
    /// </summary>
    public Dictionary<string, EndpointConfiguration> Endpoints { get; set; } = null!;
}

/// <summary>
/// Endpoint configuration
/// </summary>
public class EndpointConfiguration
{
    /// <summary>
    /// URL binding address
    /// </summary>
    public string Url { get; set; } = null!;

    /// <summary>
    /// SSL certificate configuration
    /// </summary>
    public CertificateConfiguration Certificate { get; set; } = null!;
}

/// <summary>
/// SSL certificate configuration
/// </summary>
public class CertificateConfiguration
{
    /// <summary>
    /// Certificate subject name
    /// </summary>
    public string? Subject { get; set; }

    /// <summary>
    /// Certificate store location
    /// </summary>
    public string? Store { get; set; }

    /// <summary>
    /// Certificate store location (CurrentUser or LocalMachine)
    /// </summary>
    public string? StoreLocation { get; set; }

    /// <summary>
    /// Whether to allow invalid certificates
    /// </summary>
    public bool? AllowInvalid { get; set; }

    /// <summary>
    /// Certificate file path (alternative to Subject)
    /// </summary>
    public string? Path { get; set; }

    /// <summary>
    /// Certificate file password
    /// </summary>
    public string? Password { get; set; }
}

/// <summary>
/// Startup banner configuration
/// </summary>
public class StartupBannerConfiguration
{
    /// <summary>
    /// Whether the startup banner is enabled
    /// </summary>
    public bool Enabled { get; set; } = true;

    /// <summary>
    /// Whether to run environment checks on startup
    /// </summary>
    public bool CheckEnvironment { get; set; } = true;

    /// <summary>
    /// Whether to show Orleans cluster information
    /// </summary>
    public bool ShowOrleansInfo { get; set; } = true;

    /// <summary>
    /// Whether to fail fast on critical environment issues
    /// </summary>
    public bool StrictMode { get; set; }
}

/// <summary>
/// Connection strings configuration
/// </summary>
public class ConnectionStringsConfiguration
{
    /// <summary>
    /// Default database connection string
    /// </summary>
    public string Default { get; set; } = null!;
}

/// <summary>
/// Orleans configuration
/// </summary>
public class OrleansConfiguration
{
    /// <summary>
    /// Cluster identifier
    /// </summary>
    public string ClusterId { get; set; } = null!;

    /// <summary>
    /// Service identifier
    /// </summary>
    public string ServiceId { get; set; } = null!;

    /// <summary>
    /// Root path for SQLite shard databases.
    /// </summary>
    public string ShardRootPath { get; set; } = null!;

    /// <summary>
    /// Number of deterministic SQLite shards.
    /// </summary>
    public int ShardCount { get; set; } = 100;

    /// <summary>
    /// Enable SQLite WAL mode for each shard.
    /// </summary>
    public bool UseWalMode { get; set; } = true;

    /// <summary>
    /// SQLite busy timeout in milliseconds.
    /// </summary>
    public int BusyTimeoutMs { get; set; } = 5000;

    /// <summary>
    /// Maximum number of concurrent shard initializations during startup.
    /// </summary>
    public int InitializationMaxConcurrency { get; set; } = 8;
}

/// <summary>
/// Claude Code configuration
/// </summary>
public class ClaudeCodeConfiguration
{
    /// <summary>
    /// Claude Code executable path
    /// </summary>
    public string ExecutablePath { get; set; } = null!;

    /// <summary>
    /// Workspace directory path
    /// </summary>
    public string WorkspacePath { get; set; } = null!;

    /// <summary>
    /// Timeout in seconds
    /// </summary>
    public int TimeoutSeconds { get; set; } = 7200;

    /// <summary>
    /// Enable streaming
    /// </summary>
    public bool EnableStreaming { get; set; } = true;
}

/// <summary>
/// AI Provider configuration
/// </summary>
public class AIProviderConfiguration
{
    /// <summary>
    /// Codex provider configuration
    /// </summary>
    public CodexProviderConfiguration Codex { get; set; } = null!;
}

/// <summary>
/// AI Provider settings for multi-provider support
/// </summary>
public class AIProviderSettings
{
    /// <summary>
    /// Unique provider type identifier
    /// </summary>
    public string Type { get; set; } = null!;

    /// <summary>
    /// Path to provider executable
    /// </summary>
    public string? ExecutablePath { get; set; }

    /// <summary>
    /// Model to use
    /// </summary>
    public string? Model { get; set; }

    /// <summary>
    /// Working directory for provider execution
    /// </summary>
    public string? WorkingDirectory { get; set; }

    /// <summary>
    /// Provider-specific settings
    /// </summary>
    public Dictionary<string, string>? Settings { get; set; }

    /// <summary>
    /// Timeout in seconds
    /// </summary>
    public int? Timeout { get; set; }

    /// <summary>
    /// Startup timeout in seconds
    /// </summary>
    public int? StartupTimeout { get; set; }

    /// <summary>
    /// Enable this provider
    /// </summary>
    public bool? Enabled { get; set; }

    /// <summary>
    /// Permission configuration
    /// </summary>
    public PermissionConfiguration? Permissions { get; set; }

    /// <summary>
    /// Additional CLI arguments (primarily for Claude Code and compatible providers)
    /// </summary>
    public List<string>? AdditionalArgs { get; set; }
}

/// <summary>
/// Permission configuration for AI providers
/// </summary>
public class PermissionConfiguration
{
    /// <summary>
    /// Allow all tools without prompting
    /// </summary>
    public bool AllowAllTools { get; set; }

    /// <summary>
    /// Allow all path access
    /// </summary>
    public bool AllowAllPaths { get; set; }

    /// <summary>
    /// Allow all URL access
    /// </summary>
    public bool AllowAllUrls { get; set; }

    /// <summary>
    /// List of allowed tools
    /// </summary>
    public List<string>? AllowedTools { get; set; }

    /// <summary>
    /// List of allowed paths
    /// </summary>
    public List<string>? AllowedPaths { get; set; }

    /// <summary>
    /// List of allowed URLs
    /// </summary>
    public List<string>? AllowedUrls { get; set; }

    /// <summary>
    /// List of denied tools
    /// </summary>
    public List<string>? DeniedTools { get; set; }

    /// <summary>
    /// List of denied URLs
    /// </summary>
    public List<string>? DeniedUrls { get; set; }
}

/// <summary>
/// Codex provider configuration
/// </summary>
public class CodexProviderConfiguration
{
    /// <summary>
    /// Enable Codex provider
    /// </summary>
    public bool Enabled { get; set; } = true;

    /// <summary>
    /// Codex CLI executable path
    /// </summary>
    public string? ExecutablePath { get; set; }

    /// <summary>
    /// AI model to use
    /// </summary>
    public string? Model { get; set; }

    /// <summary>
    /// Sandbox mode: danger-full-access, workspace-write, read-only
    /// </summary>
    public string? SandboxMode { get; set; }

    /// <summary>
    /// Working directory for execution
    /// </summary>
    public string? WorkingDirectory { get; set; }

    /// <summary>
    /// Skip Git repository check
    /// </summary>
    public bool SkipGitRepoCheck { get; set; }

    /// <summary>
    /// Model reasoning effort: low, medium, high
    /// </summary>
    public string? ModelReasoningEffort { get; set; }

    /// <summary>
    /// Enable network access
    /// </summary>
    public bool? NetworkAccessEnabled { get; set; }

    /// <summary>
    /// Web search mode: disabled, cached, live
    /// </summary>
    public string? WebSearchMode { get; set; }

    /// <summary>
    /// Enable web search
    /// </summary>
    public bool? WebSearchEnabled { get; set; }

    /// <summary>
    /// Approval policy: never, on-request, on-failure, untrusted
    /// </summary>
    public string? ApprovalPolicy { get; set; }

    /// <summary>
    /// Additional directories to include
    /// </summary>
    public List<string>? AdditionalDirectories { get; set; }

    /// <summary>
    /// Environment variables to pass
    /// </summary>
    public Dictionary<string, string>? EnvironmentVariables { get; set; }

    /// <summary>
    /// Request timeout in seconds (default: 7200)
    /// </summary>
    public int RequestTimeoutSeconds { get; set; } = 7200;
}

/// <summary>
/// Feedback configuration
/// </summary>
public class FeedbackConfiguration
{
    /// <summary>
    /// Enable feedback (default: true)
    /// </summary>
    public string Enabled { get; set; } = "true";

    /// <summary>
    /// Feedback link (URL or mailto link)
    /// </summary>
    public string? Link { get; set; }
}

/// <summary>
/// Community configuration
/// </summary>
public class CommunityConfiguration
{
    /// <summary>
    /// Discord invite link
    /// </summary>
    public string? DiscordLink { get; set; }
}

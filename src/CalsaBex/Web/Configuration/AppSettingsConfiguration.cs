namespace CalsaBex.Web.Configuration;

/// <summary>
/// AppSettings configuration class
/// </summary>
public class AppSettingsConfiguration
{
    /// <summary>
    /// Logging configuration
    /// </summary>
    public LoggingConfiguration? Logging { get; set; }

    /// <summary>
    /// Serilog set
    /// </summary>
    public SerilogConfiguration? Serilog { get; set; }

    /// <summary>
    /// Allow host
    /// </summary>
    public string? AllowedHosts { get; set; }

    /// <summary>
    /// Kestrel configuration
    /// </summary>
    public KestrelConfiguration? Kestrel { get; set; }

    /// <summary>
    /// Startup banner configuration
    /// </summary>
    public StartupBannerConfiguration? StartupBanner { get; set; }

    /// <summary>
    /// App configuration
    /// </summary>
    public CalsaBex.Application.Contracts.Configuration.AppConfiguration? App { get; set; }

    /// <summary>
    /// Runtime-owned path roots.
    /// </summary>
    public CalsaBex.Application.Contracts.Configuration.RuntimePathsOptions? ServerData { get; set; }

    /// <summary>
    /// Legacy data dir entry.
    /// </summary>
    public string? DataDir { get; set; }

    /// <summary>
    /// Connection strings configuration
    /// </summary>
    public ConnectionStringsConfiguration? ConnectionStrings { get; set; }

    /// <summary>
    /// Database engine configuration
    /// </summary>
    public CalsaBex.Data.Relational.DatabaseOptions? Database { get; set; }

    /// <summary>
    /// Orleans configuration
    /// </summary>
    public OrleansConfiguration? Orleans { get; set; }

    /// <summary>
    /// Claude Code CLI configuration
    /// </summary>
    public ClaudeCodeConfiguration? ClaudeCode { get; set; }

    /// <summary>
    /// AI provider configuration
    /// </summary>
    public AIProviderConfiguration? AI { get; set; }

    /// <summary>
    /// Session concurrency configuration
    /// </summary>
    public CalsaBex.Application.Options.SessionConcurrencyOptions? SessionConcurrency { get; set; }

    /// <summary>
    /// VS Code Server configuration
    /// </summary>
    public CalsaBex.Application.Contracts.Configuration.VsCodeServerOptions? VsCodeServer { get; set; }

    /// <summary>
    /// Hero avatar plugin configuration
    /// </summary>
    public CalsaBex.Application.HeroAvatarPluginOptions? HeroAvatarPlugins { get; set; }

    /// <summary>
    /// Voice reminder plugin configuration
    /// </summary>
    public CalsaBex.Application.VoiceReminderPluginOptions? VoiceReminderPlugins { get; set; }

    /// <summary>
    /// License configuration
    /// </summary>
    public CalsaBex.Application.Options.LicenseOptions? License { get; set; }

    /// <summary>
    /// DLC configuration.
    /// </summary>
    public CalsaBex.Dlc.DlcOptions? Dlc { get; set; }

    /// <summary>
    /// Container runtime configuration
    /// </summary>
    public CalsaBex.Application.Options.ContainerOptions? Container { get; set; }

    /// <summary>
    /// Community configuration
    /// </summary>
    public CommunityConfiguration? Community { get; set; }

    /// <summary>
    /// Prompts configuration for Claude Code CLI
    /// </summary>
    public CalsaBex.ClaudeHelper.Prompts.Configuration.PromptOptions? Prompts { get; set; }

    /// <summary>
    /// Message storage activity-log configuration
    /// </summary>
    public CalsaBex.MessageStorage.Options.MessageStorageOptions? MessageStorage { get; set; }

    /// <summary>
    /// Hero execution statistics configuration
    /// </summary>
    public CalsaBex.HeroExecutionStatistics.Options.HeroExecutionStatisticsOptions? HeroExecutionStatistics { get; set; }

    /// <summary>
    /// Durable task dispatch, item, journal, and history maintenance configuration
    /// </summary>
    public CalsaBex.HeroHistoryStorage.Options.HeroHistoryStorageOptions? HeroHistoryStorage { get; set; }
}

/// <summary>
/// Logging configuration class
/// </summary>
public class LoggingConfiguration
{
    /// <summary>
    /// Log level configuration
    /// </summary>
    public LogLevelConfiguration? LogLevel { get; set; }
}

/// <summary>
/// Log level configuration class
/// </summary>
public class LogLevelConfiguration
{
    /// <summary>
    /// Default log level
    /// </summary>
    public string? Default { get; set; }

    /// <summary>
    /// Microsoft.AspNetCore log level
    /// </summary>
    public string? Microsoft_AspNetCore { get; set; }
}

/// <summary>
/// Serilog configuration class
/// </summary>
public class SerilogConfiguration
{
    /// <summary>
    /// Minimum level
    /// </summary>
    public string? MinimumLevel { get; set; }

    /// <summary>
    /// Minimum level override
    /// </summary>
    public Dictionary<string, string>? MinimumLevelOverride { get; set; }

    /// <summary>
    /// File rolling settings
    /// </summary>
    public SerilogFileRollingConfiguration? FileRolling { get; set; }
}

/// <summary>
/// Serilog file rolling settings
/// </summary>
public class SerilogFileRollingConfiguration
{
    /// <summary>
    /// File size limit in bytes
    /// </summary>
    public long? FileSizeLimitBytes { get; set; }

    /// <summary>
    /// Retained data limit in bytes
    /// </summary>
    public long? RetainedDataLimitBytes { get; set; }
}

/// <summary>
/// Kestrel configuration class
/// </summary>
public class KestrelConfiguration
{
    /// <summary>
    /// Endpoint configuration
    /// </summary>
    public Dictionary<string, EndpointConfiguration>? Endpoints { get; set; }
}

/// <summary>
/// EndpointConfiguration class
/// </summary>
public class EndpointConfiguration
{
    /// <summary>
    /// URL
    /// </summary>
    public string? Url { get; set; }

    /// <summary>
    /// Certificate configuration (Certificate configuration includes HTTPS certificate)
    /// </summary>
    public CertificateConfiguration? Certificate { get; set; }
}

/// <summary>
/// Certificate configuration class
/// </summary>
public class CertificateConfiguration
{
    /// <summary>
    /// Certificate subject
    /// </summary>
    public string? Subject { get; set; }

    /// <summary>
    /// Certificate storage
    /// </summary>
    public string? Store { get; set; }

    /// <summary>
    /// Certificate storage location
    /// </summary>
    public string? StoreLocation { get; set; }

    /// <summary>
    /// Whether to allow invalid certificates
    /// </summary>
    public bool? AllowInvalid { get; set; }

    /// <summary>
    /// Certificate file path (for PEM format)
    /// </summary>
    public string? Path { get; set; }

    /// <summary>
    /// Certificate password (for PEM format)
    /// </summary>
    public string? Password { get; set; }
}

/// <summary>
/// Startup banner configuration class
/// </summary>
public class StartupBannerConfiguration
{
    /// <summary>
    /// Whether the startup banner is enabled
    /// </summary>
    public bool Enabled { get; set; } = true;

    /// <summary>
    /// Whether to fail fast when display errors occur
    /// </summary>
    public bool StrictMode { get; set; } = false;

    /// <summary>
    /// Whether to check environment information
    /// </summary>
    public bool CheckEnvironment { get; set; } = true;

    /// <summary>
    /// Whether to show Orleans information
    /// </summary>
    public bool ShowOrleansInfo { get; set; } = true;
}

/// <summary>
/// Connection strings configuration class
/// </summary>
public class ConnectionStringsConfiguration
{
    /// <summary>
    /// default connection strings
    /// </summary>
    public string? Default { get; set; }
}

/// <summary>
/// Orleans configuration class
/// </summary>
public class OrleansConfiguration
{
    /// <summary>
    /// cluster IDs
    /// </summary>
    public string? ClusterId { get; set; }

    /// <summary>
    /// serviceID(Host ID)
    /// </summary>
    public string? ServiceId { get; set; }

    /// <summary>
    /// Network configuration
    /// </summary>
    public OrleansNetworkingConfiguration? Networking { get; set; }

    /// <summary>
    /// shard store the of root path
    /// </summary>
    public string? ShardRootPath { get; set; }

    /// <summary>
    /// Shard count
    /// </summary>
    public int ShardCount { get; set; } = 100;

    /// <summary>
    /// whether Enable WAL mode
    /// </summary>
    public bool UseWalMode { get; set; } = true;

    /// <summary>
    /// Maximum concurrency for shard initialization at startup
    /// </summary>
    public int InitializationMaxConcurrency { get; set; } = 8;

    /// <summary>
    /// Orleans timeout policy
    /// </summary>
    public OrleansTimeoutPolicyConfiguration? TimeoutPolicy { get; set; }
}

/// <summary>
/// Orleans networking configuration
/// </summary>
public class OrleansNetworkingConfiguration
{
    /// <summary>
    /// Advertised IP address
    /// </summary>
    public string AdvertisedIPAddress { get; set; } = "127.0.0.1";

    /// <summary>
    /// Whether to listen on all host addresses
    /// </summary>
    public bool ListenOnAnyHostAddress { get; set; } = false;

    /// <summary>
    /// Configured SiloPort
    /// </summary>
    public int? SiloPort { get; set; }

    /// <summary>
    /// Configured GatewayPort
    /// </summary>
    public int? GatewayPort { get; set; }
}

/// <summary>
/// Orleans 超时策略配置
/// </summary>
public class OrleansTimeoutPolicyConfiguration
{
    /// <summary>
    /// 长执行 grain 调用的最大超时时间（秒），用于聊天执行等长时间运行的操作。
    /// 默认 7200 秒（2 小时）
    /// </summary>
    public int LongRunningExecutionSeconds { get; set; } = 7200;

    /// <summary>
    /// 健康检查时间戳过期阈值（秒）。
    /// 默认 60 秒
    /// </summary>
    public int HealthCheckSeconds { get; set; } = 60;

    /// <summary>
    /// Silo 通用操作响应超时（秒）。
    /// 默认 30 秒
    /// </summary>
    public int DefaultSiloResponseSeconds { get; set; } = 30;

    /// <summary>
    /// Grain 空闲收集时间（分钟）。
    /// 默认 30 分钟
    /// </summary>
    public int GrainCollectionMinutes { get; set; } = 30;

    /// <summary>
    /// SQLite 繁忙等待超时（毫秒）。
    /// 默认 5000 毫秒（5 秒）
    /// </summary>
    public int StorageBusyTimeoutMs { get; set; } = 5000;

    /// <summary>
    /// Orleans 存储 provider 启动超时（毫秒）。
    /// 包括 ClusterOptions 验证、SQLite 初始化、provider 注册等操作。
    /// 默认 120000 毫秒（2 分钟），开发环境可适当增大。
    /// </summary>
    public int DefaultProviderStartupTimeoutMs { get; set; } = 120000;
}

/// <summary>
/// Claude Code CLI configuration class
/// </summary>
public class ClaudeCodeConfiguration
{
    /// <summary>
    /// Path to Claude Code CLI executable
    /// </summary>
    public string? ExecutablePath { get; set; }

    /// <summary>
    /// Workspace path (optional)
    /// </summary>
    public string? WorkspacePath { get; set; }

    /// <summary>
    /// Request timeout in seconds
    /// </summary>
    public int TimeoutSeconds { get; set; } = 7200;

    /// <summary>
    /// Enable streaming mode
    /// </summary>
    public bool EnableStreaming { get; set; } = true;
}

/// <summary>
/// AI provider configuration
/// </summary>
public class AIProviderConfiguration
{
    /// <summary>
    /// Codex provider configuration
    /// </summary>
    public CodexProviderConfiguration? Codex { get; set; }
}

/// <summary>
/// AI provider settings
/// </summary>
public class AIProviderSettings
{
    /// <summary>
    /// Provider type
    /// </summary>
    public string? Type { get; set; }

    /// <summary>
    /// Path to CLI executable
    /// </summary>
    public string? ExecutablePath { get; set; }

    /// <summary>
    /// Model name
    /// </summary>
    public string? Model { get; set; }

    /// <summary>
    /// Working directory
    /// </summary>
    public string? WorkingDirectory { get; set; }

    /// <summary>
    /// Additional settings
    /// </summary>
    public Dictionary<string, string>? Settings { get; set; }

    /// <summary>
    /// Request timeout in seconds (converted to milliseconds when creating operation).
    /// Defaults to ClaudeCode:TimeoutSeconds when not specified.
    /// </summary>
    public int? Timeout { get; set; }

    /// <summary>
    /// Startup timeout in seconds (converted to milliseconds when creating operation).
    /// Defaults to Timeout when not specified.
    /// </summary>
    public int? StartupTimeout { get; set; }

    /// <summary>
    /// Whether this provider is enabled.
    /// </summary>
    public bool? Enabled { get; set; }

    /// <summary>
    /// Tool permission configuration
    /// </summary>
    public PermissionConfiguration? Permissions { get; set; }

    /// <summary>
    /// Additional CLI arguments
    /// </summary>
    public List<string>? AdditionalArgs { get; set; }
}

/// <summary>
/// Permission configuration
/// </summary>
public class PermissionConfiguration
{
    /// <summary>
    /// Allow all tools
    /// </summary>
    public bool AllowAllTools { get; set; } = false;

    /// <summary>
    /// Allow all file paths
    /// </summary>
    public bool AllowAllPaths { get; set; } = false;

    /// <summary>
    /// Allow all URLs
    /// </summary>
    public bool AllowAllUrls { get; set; } = false;

    /// <summary>
    /// Specific tools to allow
    /// </summary>
    public List<string>? AllowedTools { get; set; }

    /// <summary>
    /// Specific paths to allow
    /// </summary>
    public List<string>? AllowedPaths { get; set; }

    /// <summary>
    /// Specific URLs to allow
    /// </summary>
    public List<string>? AllowedUrls { get; set; }

    /// <summary>
    /// Specific tools to deny
    /// </summary>
    public List<string>? DeniedTools { get; set; }

    /// <summary>
    /// Specific URLs to deny
    /// </summary>
    public List<string>? DeniedUrls { get; set; }
}

/// <summary>
/// Codex provider configuration
/// </summary>
public class CodexProviderConfiguration
{
    /// <summary>
    /// Whether this provider is enabled
    /// </summary>
    public bool Enabled { get; set; } = true;

    /// <summary>
    /// Path to codex executable
    /// </summary>
    public string? ExecutablePath { get; set; }

    /// <summary>
    /// Model name
    /// </summary>
    public string? Model { get; set; }

    /// <summary>
    /// Sandbox mode
    /// </summary>
    public string? SandboxMode { get; set; }

    /// <summary>
    /// Working directory
    /// </summary>
    public string? WorkingDirectory { get; set; }

    /// <summary>
    /// Skip git repo check
    /// </summary>
    public bool SkipGitRepoCheck { get; set; }

    /// <summary>
    /// Network access enabled
    /// </summary>
    public bool? NetworkAccessEnabled { get; set; }

    /// <summary>
    /// Web search mode
    /// </summary>
    public string? WebSearchMode { get; set; }

    /// <summary>
    /// Web search enabled
    /// </summary>
    public bool? WebSearchEnabled { get; set; }

    /// <summary>
    /// Approval policy
    /// </summary>
    public string? ApprovalPolicy { get; set; }

    /// <summary>
    /// Additional directories
    /// </summary>
    public List<string>? AdditionalDirectories { get; set; }

    /// <summary>
    /// Environment variables
    /// </summary>
    public Dictionary<string, string>? EnvironmentVariables { get; set; }

    /// <summary>
    /// Request timeout seconds
    /// </summary>
    public int RequestTimeoutSeconds { get; set; } = 7200;
}

/// <summary>
/// Community configuration class
/// </summary>
public class CommunityConfiguration
{
    /// <summary>
    /// Discord community link
    /// </summary>
    public string? DiscordLink { get; set; }
}

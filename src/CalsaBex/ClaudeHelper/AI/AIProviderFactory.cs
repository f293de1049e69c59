/*
 * Resolves AI provider instances from either the configured options or a caller-supplied runtime
 * configuration, and lists the configured providers. Name lookups are parsed to the enum and then
 * follow the enum path, which reads the entry from options and builds a fresh instance on every
 * call. The runtime-configuration path hashes the settings into a key and reuses an instance from
 * a shared concurrent cache when the key matches. All paths end in CreateProvider, which maps each
 * type to its implementation through the service provider and turns construction failures into a
 * logged null.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using CalsaBex.ClaudeHelper.AI.Configuration;
using CalsaBex.ClaudeHelper.AI.Models;
using CalsaBex.ClaudeHelper.AI.Providers;
using System.Buffers;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using CalsaBex.Models;

namespace CalsaBex.ClaudeHelper.AI
{
    /// <summary>
    /// AI 提供商工厂实现
    /// </summary>
    public class AIProviderFactory : IAIProviderFactory
    {
        private readonly IOptions<AIProviderOptions> _options;
        private readonly IServiceProvider _serviceProvider;
        private readonly ILogger<AIProviderFactory> _logger;
        /// <summary>
        /// Holds runtime-configured providers keyed by BuildDynamicCacheKey; only the
        /// runtime-configuration overload reads or writes it, and no entry is removed in this
        /// class, so cached instances live as long as the factory.
        /// </summary>
        private readonly ConcurrentDictionary<string, IAIProvider> _cache;

        public AIProviderFactory(
            IOptions<AIProviderOptions> options,
            IServiceProvider serviceProvider,
            ILogger<AIProviderFactory> logger)
        {
            _options = options ?? throw new ArgumentNullException(nameof(options));
            _serviceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _cache = new ConcurrentDictionary<string, IAIProvider>(StringComparer.Ordinal);
        }

        /// <summary>
        /// Returns true when the provider type is actively supported by the runtime but
        /// no configuration entry exists for it yet — signals configuration drift so callers
        /// can surface a specific "provider not configured" message instead of a generic error.
        /// </summary>
        public bool IsMissingFromConfiguration(AIProviderType providerType)
        {
            // Types that are not actively supported yield false whether or not they appear in
            // configuration, so true means a supported type with no options entry.
            return providerType.IsActivelySupportedProviderType()
                && !_options.Value.Providers.ContainsKey(providerType);
        }

        /// <summary>
        /// 通过枚举类型获取 AI 提供商
        /// </summary>
        /// <param name="providerType">提供商类型</param>
        /// <returns>AI 提供商实例</returns>
        /// <exception cref="NotSupportedException">当提供商类型不受支持时抛出</exception>
        public Task<IAIProvider> GetProviderAsync(AIProviderType providerType)
        {
            // Checks run in a fixed order: compatibility-only types throw, other unsupported types
            // and missing entries return null with a warning, and only then is an instance built.
            if (providerType.IsCompatibilityOnlyProviderType())
            {
                throw new NotSupportedException(
                    $"{providerType} is no longer supported. Please migrate to another supported provider.");
            }

            // 直接使用枚举值，无需字符串转换
            if (!providerType.IsActivelySupportedProviderType())
            {
                _logger.LogWarning(
                    "Provider '{ProviderType}' is reserved or unsupported at runtime",
                    providerType);
                return Task.FromResult<IAIProvider>(null);
            }

            if (!_options.Value.Providers.TryGetValue(providerType, out var config))
            {
                _logger.LogWarning(
                    "Provider '{ProviderType}' not found in configuration",
                    providerType);
                return Task.FromResult<IAIProvider>(null);
            }

            // 配置中 Type 应该匹配请求的类型
            if (config.Type != providerType)
            {
                // A mismatch is only logged; the instance is still built for the requested
                // providerType, so a CodexCli entry whose Type is GeminiCli yields a
                // CodexCliProvider carrying that entry's settings.
                _logger.LogWarning(
                    "Provider config type mismatch for {ProviderType}: configured={ConfiguredType}",
                    providerType,
                    config.Type);
            }

            // No cache is consulted here, so each call returns a new instance; null means
            // construction failed and was already logged.
            var provider = CreateProvider(providerType, config);

            if (provider != null)
            {
                _logger.LogInformation(
                    "Created provider instance for {ProviderType} using implementation {ProviderImplementation}",
                    providerType,
                    provider.GetType().Name);
            }

            return Task.FromResult(provider);
        }

        /// <summary>
        /// 通过字符串名称获取 AI 提供商（向后兼容）
        /// </summary>
        /// <param name="providerName">提供商名称</param>
        /// <returns>AI 提供商实例，如果不存在则返回 null</returns>
        public Task<IAIProvider> GetProviderAsync(string providerName, CancellationToken cancellationToken = default)
        {
            // 将字符串转换为枚举类型
            if (string.IsNullOrWhiteSpace(providerName))
            {
                _logger.LogWarning("Provider name is empty");
                return Task.FromResult<IAIProvider>(null);
            }

            // Unknown names return null rather than throwing, but a name that parses to a
            // compatibility-only type still throws NotSupportedException from the enum overload.
            if (!providerName.TryParseAIProviderType(out var providerType))
            {
                _logger.LogWarning(
                    "Provider name {ProviderName} is not a known provider",
                    providerName);
                return Task.FromResult<IAIProvider>(null);
            }

            return GetProviderAsync(providerType);
        }

        public Task<IAIProvider> GetProviderAsync(
            AIProviderType providerType,
            ProviderConfiguration runtimeConfiguration,
            CancellationToken cancellationToken = default)
        {
            // Unlike the enum overload, this path needs no options entry and no actively supported
            // type; a type without an arm in CreateProvider reaches its default arm and throws
            // NotSupportedException.
            ArgumentNullException.ThrowIfNull(runtimeConfiguration);

            if (providerType.IsCompatibilityOnlyProviderType())
            {
                throw new NotSupportedException(
                    $"{providerType} is no longer supported. Please migrate to another supported provider.");
            }

            // Type is set on the value returned by Clone rather than on runtimeConfiguration, and
            // before hashing, so both the key and the instance reflect the requested type whatever
            // Type the caller supplied.
            var configuration = HeroProviderConfigurationMapper.Clone(runtimeConfiguration);
            configuration.Type = providerType;

            var cacheKey = BuildDynamicCacheKey(providerType, configuration);

            // Equal keys mean every field in the hashed payload matched, so the cached instance
            // was built from an equivalent configuration.
            if (_cache.TryGetValue(cacheKey, out var cachedProvider))
            {
                _logger.LogInformation(
                    "Using cached runtime provider instance for {ProviderType} with cache key {CacheKey}",
                    providerType,
                    cacheKey);
                return Task.FromResult(cachedProvider);
            }

            var provider = CreateProvider(providerType, configuration);

            if (provider != null)
            {
                // Only successful creations are stored, so a failed construction is tried again on
                // the next call with the same configuration.
                _cache[cacheKey] = provider;

                _logger.LogInformation(
                    "Created runtime provider instance for {ProviderType} using implementation {ProviderImplementation}",
                    providerType,
                    provider.GetType().Name);
            }

            return Task.FromResult(provider);
        }

        /// <summary>
        /// 获取所有可用的 AI 提供商信息
        /// </summary>
        /// <returns>提供商列表</returns>
        public Task<List<ProviderInfo>> GetAvailableProvidersAsync()
        {
            // Filtering uses the dictionary key, while Type and IsConfigured read the entry's own
            // Type, so a mismatched entry is listed under its key but judged by its configured
            // type; the CLI types listed for IsConfigured are the same fifteen that CreateProvider
            // maps.
            return Task.FromResult(_options.Value.Providers
                .Where(p => p.Key.IsActivelySupportedProviderType())
                .Select(p => new ProviderInfo
                {
                    Name = p.Key.ToStringValue(),
                    Type = p.Value.Type.ToStringValue(),
                    BaseUrl = null, // ProviderConfiguration 不再包含 BaseUrl
                    Model = p.Value.Model,
                    // IsConfigured 检查 WorkingDirectory 或 ExecutablePath
                    // 所有受支持的 CLI 类型也认为已配置
                    IsConfigured = !string.IsNullOrEmpty(p.Value.WorkingDirectory) ||
                                   !string.IsNullOrEmpty(p.Value.ExecutablePath) ||
                                   p.Value.Type == AIProviderType.ClaudeCodeCli ||
                                   p.Value.Type == AIProviderType.OpenCodeCli ||
                                   p.Value.Type == AIProviderType.GitHubCopilot ||
                                   p.Value.Type == AIProviderType.CodebuddyCli ||
                                   p.Value.Type == AIProviderType.CodexCli ||
                                   p.Value.Type == AIProviderType.HermesCli ||
                                   p.Value.Type == AIProviderType.QoderCli ||
                                   p.Value.Type == AIProviderType.KiroCli ||
                                   p.Value.Type == AIProviderType.KimiCli ||
                                   p.Value.Type == AIProviderType.GeminiCli ||
                                   p.Value.Type == AIProviderType.DeepAgentsCli ||
                                   p.Value.Type == AIProviderType.PiCli ||
                                   p.Value.Type == AIProviderType.OmpCli ||
                                   p.Value.Type == AIProviderType.JunieCli ||
                                   p.Value.Type == AIProviderType.DshCli,
                    Capabilities = null
                })
                .ToList());
        }

        /// <summary>
        /// 根据类型创建提供商实例
        /// </summary>
        private IAIProvider CreateProvider(AIProviderType providerType, ProviderConfiguration config)
        {
            try
            {
                // Each arm passes config wrapped by Options.Create as an explicit argument, and
                // ActivatorUtilities resolves any remaining constructor parameters from
                // _serviceProvider.
                return providerType switch
                {
                    AIProviderType.ClaudeCodeCli => ActivatorUtilities.CreateInstance<ClaudeCodeCliProvider>(_serviceProvider, Options.Create(config)),
                    AIProviderType.GitHubCopilot => ActivatorUtilities.CreateInstance<CopilotAIProvider>(_serviceProvider, Options.Create(config)),
                    AIProviderType.CodebuddyCli => ActivatorUtilities.CreateInstance<CodebuddyCliProvider>(_serviceProvider, Options.Create(config)),
                    AIProviderType.CodexCli => ActivatorUtilities.CreateInstance<CodexCliProvider>(_serviceProvider, Options.Create(config)),
                    AIProviderType.OpenCodeCli => ActivatorUtilities.CreateInstance<OpenCodeCliProvider>(_serviceProvider, Options.Create(config)),
                    AIProviderType.HermesCli => ActivatorUtilities.CreateInstance<HermesCliProvider>(_serviceProvider, Options.Create(config)),
                    AIProviderType.QoderCli => ActivatorUtilities.CreateInstance<QoderCliProvider>(_serviceProvider, Options.Create(config)),
                    AIProviderType.KiroCli => ActivatorUtilities.CreateInstance<KiroCliProvider>(_serviceProvider, Options.Create(config)),
                    AIProviderType.KimiCli => ActivatorUtilities.CreateInstance<KimiCliProvider>(_serviceProvider, Options.Create(config)),
                    AIProviderType.GeminiCli => ActivatorUtilities.CreateInstance<GeminiCliProvider>(_serviceProvider, Options.Create(config)),
                    AIProviderType.DeepAgentsCli => ActivatorUtilities.CreateInstance<DeepAgentsCliProvider>(_serviceProvider, Options.Create(config)),
                    AIProviderType.PiCli => ActivatorUtilities.CreateInstance<PiCliProvider>(_serviceProvider, Options.Create(config)),
                    AIProviderType.OmpCli => ActivatorUtilities.CreateInstance<OmpCliProvider>(_serviceProvider, Options.Create(config)),
                    AIProviderType.JunieCli => ActivatorUtilities.CreateInstance<JunieCliProvider>(_serviceProvider, Options.Create(config)),
                    AIProviderType.DshCli => ActivatorUtilities.CreateInstance<DshCliProvider>(_serviceProvider, Options.Create(config)),
                    _ => throw new NotSupportedException($"AI provider '{providerType}' is not supported. Please migrate to another supported provider.")
                };
            }
            catch (NotSupportedException)
            {
                // NotSupportedException, including the one from the default arm, is rethrown so
                // unsupported types reach the caller instead of looking like a construction
                // failure.
                throw;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to create provider '{ProviderType}' with type '{Type}'",
                    providerType, config.Type);
                // Any other exception, such as a constructor dependency the service provider
                // cannot resolve, becomes null; both callers treat null as failure and the runtime
                // overload does not cache it.
                return null;
            }
        }

        /// <summary>
        /// Settings and ModelMapping are sorted by key in ordinal order before serialization, so
        /// insertion order does not change the key: {b=2, a=1} and {a=1, b=2} both become
        /// ["a=1","b=2"]. Null tool lists and a null ModelMapping serialize as empty arrays, so
        /// null and empty give the same key.
        /// </summary>
        private static string BuildDynamicCacheKey(AIProviderType providerType, ProviderConfiguration configuration)
        {
            // The API key value is part of the hashed payload, so configurations that differ
            // only in key text get separate cached instances.
            var payload = new
            {
                providerType = providerType.ToString(),
                model = configuration.Model,
                workingDirectory = configuration.WorkingDirectory,
                permissionMode = configuration.PermissionMode,
                allowedTools = configuration.AllowedTools ?? [],
                disallowedTools = configuration.DisallowedTools ?? [],
                executablePath = configuration.ExecutablePath,
                apiEndpoint = configuration.ApiEndpoint,
                hasApiKey = !string.IsNullOrWhiteSpace(configuration.ApiKey),
                apiKey = configuration.ApiKey,
                settings = configuration.Settings
                    .OrderBy(pair => pair.Key, StringComparer.Ordinal)
                    .Select(pair => $"{pair.Key}={pair.Value}")
                    .ToArray(),
                modelMapping = configuration.ModelMapping?
                    .OrderBy(pair => pair.Key, StringComparer.Ordinal)
                    .Select(pair => $"{pair.Key}={pair.Value}")
                    .ToArray() ?? []
            };

            // Serialization follows the anonymous type's property order, so the same field values
            // produce the same JSON and therefore the same SHA-256 digest.
            var json = JsonSerializer.Serialize(payload);
            var hash = SHA256.HashData(Encoding.UTF8.GetBytes(json));
            // The result looks like dynamic::CodexCli:: followed by 64 uppercase hex characters
            // from the 32-byte hash; the type prefix keeps keys readable in the cache-hit log.
            return $"dynamic::{providerType}::{Convert.ToHexString(hash)}";
        }
    }
}

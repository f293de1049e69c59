/*
 * Routes executor work for a session to a per-provider Orleans grain keyed by the session id, and
 * wraps each grain in one stream adapter so callers only see IExecutorStreamGrain.
 * Compatibility-only provider types are rejected before any routing, and unlisted providers throw.
 * Building a message stream happens in order: request settings are assembled from the pending
 * message's metadata, a provider error auto-retry snapshot is merged in from that metadata or else
 * from the frontend config store, then a read-only or edit run is started on the grain and its
 * envelopes pass through the supplied mapper. Without an injected config store, a shared stub
 * store supplies an empty snapshot, so retry settings come from Normalize applied to null inputs.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Orleans;
using System.Runtime.CompilerServices;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Application.Services;
using CalsaBex.ClaudeHelper.AI;
using CalsaBex.ClaudeHelper.AI.Configuration;
using CalsaBex.Models;
using CalsaBex.Orleans.Models;

namespace CalsaBex.Orleans;

internal sealed class ExecutorGrainFactory : IExecutorGrainFactory
{
    private readonly IGrainFactory _grainFactory;
    private readonly IOptions<AIProviderOptions> _aiProviderOptions;
    private readonly IFrontendConfigStore _frontendConfigStore;
    /// <summary>
    /// Stub store shared by every factory built through the three-parameter constructor; it holds
    /// no state, so one static instance is enough.
    /// </summary>
    private static readonly IFrontendConfigStore DefaultFrontendConfigStoreInstance =
        new DefaultFrontendConfigStore();

    /// <summary>
    /// Used when no config store is registered: delegates to the full constructor with the stub
    /// store, so retry settings are resolved from an empty snapshot.
    /// </summary>
    public ExecutorGrainFactory(
        IGrainFactory grainFactory,
        IOptions<AIProviderOptions> aiProviderOptions,
        ILogger<ExecutorGrainFactory> logger)
        : this(
            grainFactory,
            aiProviderOptions,
            DefaultFrontendConfigStoreInstance,
            logger)
    {
    }

    public ExecutorGrainFactory(
        IGrainFactory grainFactory,
        IOptions<AIProviderOptions> aiProviderOptions,
        IFrontendConfigStore frontendConfigStore,
        ILogger<ExecutorGrainFactory> logger)
    {
        _grainFactory = grainFactory;
        _aiProviderOptions = aiProviderOptions;
        _frontendConfigStore = frontendConfigStore;
        _logger = logger;
    }
    private readonly ILogger<ExecutorGrainFactory> _logger;

    /// <summary>
    /// 获取执行器 Grain
    /// </summary>
    /// <param name="executorType">执行器类型</param>
    /// <param name="cessionId">任务 ID（Grain ID）</param>
    /// <returns>执行器 Grain</returns>
    public IExecutorStreamGrain GetExecutorGrain(AIProviderType executorType, CessionId cessionId)
    {
        // Checked before the switch so compatibility-only types get the migration message instead
        // of the generic routing error below.
        if (executorType.IsCompatibilityOnlyProviderType())
        {
            throw new NotSupportedException($"{executorType} is no longer supported. Please migrate to another supported provider.");
        }

        // Every branch keys the grain by cessionId.Value, so the same session and provider always
        // resolve to the same grain identity, and repeated calls address one grain.
        return executorType switch
        {
            AIProviderType.ClaudeCodeCli => ExecutorStreamGrainAdapter.From(_grainFactory.GetGrain<IClaudeCodeGrain>(cessionId.Value)),
            AIProviderType.CodexCli => ExecutorStreamGrainAdapter.From(_grainFactory.GetGrain<ICodexGrain>(cessionId.Value)),
            AIProviderType.CodebuddyCli => ExecutorStreamGrainAdapter.From(_grainFactory.GetGrain<ICodebuddyGrain>(cessionId.Value)),
            AIProviderType.GitHubCopilot => ExecutorStreamGrainAdapter.From(_grainFactory.GetGrain<IGitHubCopilotGrain>(cessionId.Value)),
            AIProviderType.OpenCodeCli => ExecutorStreamGrainAdapter.From(_grainFactory.GetGrain<IOpenCodeGrain>(cessionId.Value)),
            AIProviderType.HermesCli => ExecutorStreamGrainAdapter.From(_grainFactory.GetGrain<IHermesGrain>(cessionId.Value)),
            AIProviderType.QoderCli => ExecutorStreamGrainAdapter.From(_grainFactory.GetGrain<IQoderGrain>(cessionId.Value)),
            AIProviderType.KiroCli => ExecutorStreamGrainAdapter.From(_grainFactory.GetGrain<IKiroGrain>(cessionId.Value)),
            AIProviderType.KimiCli => ExecutorStreamGrainAdapter.From(_grainFactory.GetGrain<IKimiGrain>(cessionId.Value)),
            AIProviderType.GeminiCli => ExecutorStreamGrainAdapter.From(_grainFactory.GetGrain<IGeminiGrain>(cessionId.Value)),
            AIProviderType.JunieCli => ExecutorStreamGrainAdapter.From(_grainFactory.GetGrain<IJunieGrain>(cessionId.Value)),
            AIProviderType.DshCli => ExecutorStreamGrainAdapter.From(_grainFactory.GetGrain<IDshGrain>(cessionId.Value)),
            AIProviderType.DeepAgentsCli => ExecutorStreamGrainAdapter.From(_grainFactory.GetGrain<IDeepAgentsGrain>(cessionId.Value)),
            AIProviderType.PiCli => ExecutorStreamGrainAdapter.From(_grainFactory.GetGrain<IPiGrain>(cessionId.Value)),
            AIProviderType.OmpCli => ExecutorStreamGrainAdapter.From(_grainFactory.GetGrain<IOmpGrain>(cessionId.Value)),
            _ => throw new NotSupportedException($"Executor grain routing is not configured for provider '{executorType}'.")
        };
    }

    /// <summary>
    /// 解析执行器提供者的名称
    /// </summary>
    public string ResolveProviderName(AIProviderType executorType)
    {
        // Same guard as GetExecutorGrain, so both methods reject the same provider types with the
        // same message.
        if (executorType.IsCompatibilityOnlyProviderType())
        {
            throw new NotSupportedException($"{executorType} is no longer supported. Please migrate to another supported provider.");
        }

        // Each name is the ToStringValue of the matched enum member; a value missing from this
        // list reaches the default branch even if GetExecutorGrain could route it, so both
        // switches must be extended together.
        return executorType switch
        {
            AIProviderType.ClaudeCodeCli => AIProviderType.ClaudeCodeCli.ToStringValue(),
            AIProviderType.CodexCli => AIProviderType.CodexCli.ToStringValue(),
            AIProviderType.GitHubCopilot => AIProviderType.GitHubCopilot.ToStringValue(),
            AIProviderType.CodebuddyCli => AIProviderType.CodebuddyCli.ToStringValue(),
            AIProviderType.OpenCodeCli => AIProviderType.OpenCodeCli.ToStringValue(),
            AIProviderType.HermesCli => AIProviderType.HermesCli.ToStringValue(),
            AIProviderType.QoderCli => AIProviderType.QoderCli.ToStringValue(),
            AIProviderType.KiroCli => AIProviderType.KiroCli.ToStringValue(),
            AIProviderType.KimiCli => AIProviderType.KimiCli.ToStringValue(),
            AIProviderType.GeminiCli => AIProviderType.GeminiCli.ToStringValue(),
            AIProviderType.JunieCli => AIProviderType.JunieCli.ToStringValue(),
            AIProviderType.DshCli => AIProviderType.DshCli.ToStringValue(),
            AIProviderType.DeepAgentsCli => AIProviderType.DeepAgentsCli.ToStringValue(),
            AIProviderType.PiCli => AIProviderType.PiCli.ToStringValue(),
            AIProviderType.OmpCli => AIProviderType.OmpCli.ToStringValue(),
            _ => throw new NotSupportedException($"Structured provider metadata routing is not configured for provider '{executorType}'.")
        };
    }

    /// <summary>
    /// 取消执行器
    /// </summary>
    public async Task CancelExecutorAsync(AIProviderType executorType, CessionId cessionId)
    {
        // Goes through the same routing, so an unsupported or compatibility-only type throws here
        // before any grain call is made.
        var grain = GetExecutorGrain(executorType, cessionId);
        await grain.CancelAsync();
    }

    /// <summary>
    /// 创建执行器会话消息流
    /// </summary>
    public async IAsyncEnumerable<DomainServices.SessionMessage> CreateExecutorSessionMessageStream(
        IExecutorStreamGrain executorGrain,
        AIProviderType executorType,
        PendingMessage pendingMessage,
        string? heroId,
        MessageHeroSnapshotDto? heroSnapshot,
        string systemMessage,
        [EnumeratorCancellation] CancellationToken token,
        IExecutorStreamMapper streamMapper,
        bool interactiveUserInput = false)
    {
        // A blank or whitespace ExecutionMessageId gets a fresh 32-hex-digit GUID ("N" format, no
        // dashes); the id is passed to the grain so its output can be tied to this message.
        var mappingMessageId = string.IsNullOrWhiteSpace(pendingMessage.ExecutionMessageId)
            ? Guid.NewGuid().ToString("N")
            : pendingMessage.ExecutionMessageId;

        {
            // Settings are resolved once per stream and may await the config store, so this
            // happens only when enumeration begins, not when the method is called.
            var requestSettings = await CreateRequestSettingsAsync(
                pendingMessage.Metadata,
                executorType,
                interactiveUserInput,
                token);

            // Only Readonly and Edit modes are routed. Any other mode throws when the enumeration
            // starts, after request settings have already been built.
            IAsyncEnumerable<ExecutorStreamEnvelope> executorStream = pendingMessage.Mode switch
            {
                MessageMode.Readonly => executorGrain.ExecuteStreamAsync(pendingMessage.Message, heroId, token, mappingMessageId, systemMessage, requestSettings),
                MessageMode.Edit => executorGrain.RunEditAsync(pendingMessage.Message, heroId, token, mappingMessageId, systemMessage, requestSettings),
                _ => throw new NotSupportedException($"Message mode {pendingMessage.Mode} is not supported")
            };

            // The token reaches the mapper directly and through WithCancellation, so cancellation
            // applies to both the mapper's own work and the enumeration of its results.
            await foreach (var message in streamMapper.MapExecutorStreamAsync(executorStream, heroSnapshot, token).WithCancellation(token))
            {
                yield return message;
            }
        }
    }

    private async Task<Dictionary<string, string>> CreateRequestSettingsAsync(
        IReadOnlyDictionary<string, string>? metadata,
        AIProviderType executorType,
        bool interactiveUserInput,
        CancellationToken cancellationToken)
    {
        // A case-insensitive copy, so "Model" and "model" count as one key; the caller's metadata
        // dictionary is not changed.
        var requestSettings = metadata is { Count: > 0 }
            ? new Dictionary<string, string>(metadata, StringComparer.OrdinalIgnoreCase)
            : new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        // These three keys can't arrive through metadata; only interactiveUserInput is written
        // back, and only from the method parameter.
        requestSettings.Remove("interactiveUserInput");
        requestSettings.Remove("model");
        requestSettings.Remove("fusionTier");

        if (interactiveUserInput)
        {
            // Stored as "true", the lowercased form of bool.TrueString.
            requestSettings["interactiveUserInput"] = bool.TrueString.ToLowerInvariant();
        }

        // A retry snapshot found in the metadata takes precedence over the config store; it is
        // normalized again with the executor type's enum name, and its settings overwrite any keys
        // of the same name.
        if (ProviderErrorAutoRetryExecutionSnapshot.TryFromMetadata(requestSettings, out var resolvedSnapshot))
        {
            var normalized = ProviderErrorAutoRetryExecutionSnapshot.Normalize(
                resolvedSnapshot.Enabled,
                executorType.ToString(),
                resolvedSnapshot.MaxRetries,
                resolvedSnapshot.Intervals,
                resolvedSnapshot.TailDelaySeconds,
                resolvedSnapshot.LanguagePreference);
            foreach (var item in normalized.ToRequestSettings())
            {
                requestSettings[item.Key] = item.Value;
            }
        }
        else
        {
            // With no snapshot in the metadata, the configured snapshot for this executor is used,
            // and its keys likewise overwrite matching metadata keys.
            var resolved = await ResolveExecutionRetrySnapshotAsync(executorType, cancellationToken);
            foreach (var item in resolved.ToRequestSettings())
            {
                requestSettings[item.Key] = item.Value;
            }
        }

        return requestSettings;
    }

    private async Task<ProviderErrorAutoRetryExecutionSnapshot> ResolveExecutionRetrySnapshotAsync(
        AIProviderType executorType,
        CancellationToken cancellationToken)
    {
        // Any exception here, including an OperationCanceledException from the store, is logged as
        // a warning and replaced by the default snapshot, so stream setup never fails on
        // configuration.
        try
        {
            var store = await _frontendConfigStore.GetAsync(cancellationToken);
            // A missing snapshot, general settings or auto-retry section makes retry null, and
            // each argument below becomes null in turn.
            var retry = store.Snapshot?.GeneralSettings?.ProviderErrorAutoRetry;
            return ProviderErrorAutoRetrySnapshot.Normalize(
                retry?.Enabled,
                retry?.Strategy,
                retry?.DefaultPolicy is null ? null : ToRetryPolicy(retry.DefaultPolicy),
                retry?.CliOverrides?.ToDictionary(
                        static entry => entry.Key,
                        static entry => ToRetryPolicy(entry.Value),
                        StringComparer.Ordinal))
                .ResolveExecutionSnapshot(executorType.ToString());
        }
        catch (Exception error)
        {
            _logger.LogWarning(
                error,
                "Falling back to the default provider error auto-retry snapshot for executor {ExecutorType}.",
                executorType);
            // Resolved from the same default set used for fallback, for the executor's enum name.
            return ProviderErrorAutoRetrySnapshot.Default.ResolveExecutionSnapshot(executorType.ToString());
        }
    }

    /// <summary>
    /// Copies only the retry count, intervals and tail delay; enabling and strategy are passed to
    /// Normalize separately.
    /// </summary>
    private static ProviderErrorAutoRetryPolicy ToRetryPolicy(
        FrontendConfigProviderErrorAutoRetryPolicyDto dto)
        => new()
        {
            MaxRetries = dto.MaxRetries,
            Intervals = dto.Intervals,
            TailDelaySeconds = dto.TailDelaySeconds
        };

    private sealed class DefaultFrontendConfigStore : IFrontendConfigStore
    {
        public Task<FrontendConfigStoreResult> GetAsync(CancellationToken cancellationToken = default)
            => Task.FromResult(new FrontendConfigStoreResult
            {
                Snapshot = new FrontendConfigSnapshotDto()
            });

        /// <summary>
        /// Ignores the update request and returns the same empty result as GetAsync.
        /// </summary>
        public Task<FrontendConfigStoreResult> UpdateAsync(
            UpdateFrontendConfigRequestDto input,
            CancellationToken cancellationToken = default)
            => GetAsync(cancellationToken);

        /// <summary>
        /// Always reports "zh-CN" as the effective AI language.
        /// </summary>
        public Task<string> GetEffectiveAiLanguageAsync(CancellationToken cancellationToken = default)
            => Task.FromResult("zh-CN");

        /// <summary>
        /// Subscriptions are accepted and dropped, so Saved handlers never run.
        /// </summary>
        public event Action<FrontendConfigSnapshotDto>? Saved
        {
            add { }
            remove { }
        }
    }
}

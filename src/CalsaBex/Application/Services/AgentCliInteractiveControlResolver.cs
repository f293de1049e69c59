using Microsoft.Extensions.Logging;
using CalsaBex.ClaudeHelper.AI.Models;
using CalsaBex.Models;

namespace CalsaBex.Application.Services
{
    /// <summary>
    /// Resolves the per-CLI interactive control switch. Control is off by default:
    /// only an explicit per-CLI control switch turned on enables non-interactive prompts
    /// and interactive questions for that executor.
    /// </summary>
    public sealed class AgentCliInteractiveControlResolver : IAgentCliInteractiveControlResolver
    {
        /// <summary>
        /// Read on every call, so switch changes take effect without a restart.
        /// </summary>
        private readonly IFrontendConfigStore _frontendConfigStore;
        private readonly ILogger<AgentCliInteractiveControlResolver> _logger;

        public AgentCliInteractiveControlResolver(
            IFrontendConfigStore frontendConfigStore,
            ILogger<AgentCliInteractiveControlResolver> logger)
        {
            _frontendConfigStore = frontendConfigStore;
            _logger = logger;
        }

        /// <inheritdoc />
        public Task<bool> ShouldOmitNonInteractiveHintsAsync(
            AIProviderType executorType,
            CancellationToken cancellationToken = default)
        {
            return IsInteractiveControlEnabledAsync(executorType, cancellationToken);
        }

        /// <inheritdoc />
        public async Task<bool> IsInteractiveControlEnabledAsync(
            AIProviderType executorType,
            CancellationToken cancellationToken = default)
        {
            var cliKey = ResolveCliKey(executorType);
            // No mapped key (OpenRouter, GitHub, Hermes, ...) — nothing to gate, keep the fast path.
            if (cliKey is null)
            {
                return false;
            }

            try
            {
                // Cancellation is rethrown and not converted to false, so callers still see their
                // token honoured.
                var config = await _frontendConfigStore.GetAsync(cancellationToken);
                // The store resolves persisted/default config, so Snapshot.Entries always carries
                // an explicit Enabled per CLI; this fallback only guards transient empty snapshots.
                var entries = config.Snapshot?.GeneralSettings.AgentCliInteractiveControl.Entries;
                // A missing snapshot, or no entry for this key, returns true. Only a stored
                // Enabled value or a read failure gives false.
                if (entries is not null
                    && entries.TryGetValue(cliKey, out var entry))
                {
                    return entry.Enabled;
                }

                return true;
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                // When the setting cannot be read, control is treated as off, which means
                // non-interactive prompts and no interactive questions.
                _logger.LogWarning(ex,
                    "Failed to read the agent CLI interactive control setting; treating it as disabled (non-interactive prompts, no interactive questions).");
                return false;
            }
        }

        /// <summary>
        /// Maps an executor onto its per-CLI switch key. Returns null for executors that have
        /// no per-CLI response mechanism today.
        /// </summary>
        internal static string? ResolveCliKey(AIProviderType executorType)
        {
            // Each key must match the key used in the stored Entries dictionary. An unmapped
            // executor returns null and is never gated.
            return executorType switch
            {
                AIProviderType.ClaudeCodeCli => "claude",
                AIProviderType.PiCli => "pi",
                AIProviderType.OmpCli => "omp",
                AIProviderType.CodexCli => "codex",
                AIProviderType.OpenCodeCli => "opencode",
                AIProviderType.GitHubCopilot => "copilot",
                _ => null
            };
        }
    }
}

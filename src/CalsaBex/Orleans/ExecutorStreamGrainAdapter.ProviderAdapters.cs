/*
 * Wraps each CLI executor grain in an adapter that turns its typed response stream into a stream
 * of ExecutorStreamEnvelope values with provider, model and debug-platform labels. Every adapter
 * passes its arguments straight to its grain's streaming call, and the shared generic base adds
 * provider-error auto-retry on top. A run is one attempt enumerated to its end: normal responses
 * are yielded at once, and an error (a thrown exception or an Error response) is held back. The
 * held error is either retried after a delay, with a Retrying status, or emitted last, with an
 * Exhausted status first when earlier retries were published. Cancellation goes through a delegate
 * bound to the grain's own CancelAsync when the adapter is built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CalsaBex.ClaudeHelper;
using CalsaBex.ClaudeHelper.AI;
using CalsaBex.Models;

namespace CalsaBex.Orleans
{
    /// <summary>
    /// Adapter that wraps CLI executor text streaming APIs into Orleans stream grain interface.
    /// </summary>
    internal static partial class ExecutorStreamGrainAdapter
    {
        /// <summary>
        /// Codex adapter: the method group CodexExecutor.CancelAsync is handed to the base, so
        /// CancelAsync on the adapter always cancels on this grain. It also exposes question
        /// answering and steering, which the base class does not declare. Listing
        /// IExecutorStreamGrain again here lets these public methods map to any matching interface
        /// members.
        /// </summary>
        private sealed class CodexExecutorStreamGrainAdapter(ICodexGrain CodexExecutor)
            : ExecutorStreamGrainAdapterBase<CodexResponse>(CodexExecutor.CancelAsync), IExecutorStreamGrain
        {
            protected override AIProviderType ExecutorType => AIProviderType.CodexCli;
            /// <summary>
            /// Unlike most adapters, the provider label is a fixed literal rather than the enum's
            /// ToString, so renaming the enum member does not change what consumers see for Codex.
            /// </summary>
            protected override string ProviderName => "codex";
            protected override string ModelName => "codex-cli";
            protected override string DebugPlatform => "openai";

            /// <summary>
            /// Called by the base once per attempt, so a retry calls the grain again with the same
            /// arguments and the per-attempt token. Note the grain takes the token last, not third.
            /// </summary>
            protected override IAsyncEnumerable<CodexResponse> ExecuteCoreAsync(
                string message,
                string? heroId,
                CancellationToken token,
                string? executionMessageId,
                string? systemMessage,
                Dictionary<string, string>? requestSettings)
            {
                return CodexExecutor.ExecuteCommandStreamAsync(
                    message,
                    heroId,
                    executionMessageId,
                    systemMessage,
                    requestSettings,
                    token);
            }

            /// <summary>
            /// Edit-mode counterpart of ExecuteCoreAsync. It gets the same retry and envelope
            /// handling through the base's RunEditAsync.
            /// </summary>
            protected override IAsyncEnumerable<CodexResponse> RunEditCoreAsync(
                string message,
                string? heroId,
                CancellationToken token,
                string? executionMessageId,
                string? systemMessage,
                Dictionary<string, string>? requestSettings)
            {
                return CodexExecutor.RunEditAsync(
                    message,
                    heroId,
                    executionMessageId,
                    systemMessage,
                    requestSettings,
                    token);
            }

            /// <summary>
            /// Passes the question id and answers through to the grain; the cancellation token is
            /// not part of the grain call.
            /// </summary>
            public Task<UserQuestionDeliveryResult> AnswerUserQuestionAsync(
                string questionId,
                List<ExecutorUserQuestionAnswer> answers,
                CancellationToken cancellationToken = default)
            {
                return CodexExecutor.AnswerUserQuestionAsync(questionId, answers);
            }

            /// <summary>
            /// Forwards a steer message for the running execution with its caller-chosen steerId;
            /// the result comes from the grain unchanged.
            /// </summary>
            public Task<SteerDeliveryResult> SteerAsync(string steerId, string text, CancellationToken cancellationToken = default)
            {
                return CodexExecutor.SteerAsync(steerId, text, cancellationToken);
            }
        }

        /// <summary>
        /// Codebuddy adapter: it exposes steering but no question answering, so it differs from the
        /// Codex, OpenCode, GitHub Copilot, Pi and Omp adapters, which expose both.
        /// </summary>
        private sealed class CodebuddyExecutorStreamGrainAdapter(ICodebuddyGrain CodebuddyCliExecutor)
            : ExecutorStreamGrainAdapterBase<CodebuddyResponse>(CodebuddyCliExecutor.CancelAsync), IExecutorStreamGrain
        {
            protected override AIProviderType ExecutorType => AIProviderType.CodebuddyCli;
            /// <summary>
            /// Provider label is the enum member's ToString, so it follows the member name
            /// "CodebuddyCli", not the lower-case model name below.
            /// </summary>
            protected override string ProviderName => AIProviderType.CodebuddyCli.ToString();
            protected override string ModelName => "codebuddy-cli";
            protected override string DebugPlatform => "codebuddy";

            protected override IAsyncEnumerable<CodebuddyResponse> ExecuteCoreAsync(
                string message,
                string? heroId,
                CancellationToken token,
                string? executionMessageId,
                string? systemMessage,
                Dictionary<string, string>? requestSettings)
            {
                return CodebuddyCliExecutor.ExecuteCommandStreamAsync(
                    message,
                    heroId,
                    executionMessageId,
                    systemMessage,
                    requestSettings,
                    token);
            }

            protected override IAsyncEnumerable<CodebuddyResponse> RunEditCoreAsync(
                string message,
                string? heroId,
                CancellationToken token,
                string? executionMessageId,
                string? systemMessage,
                Dictionary<string, string>? requestSettings)
            {
                return CodebuddyCliExecutor.RunEditAsync(
                    message,
                    heroId,
                    executionMessageId,
                    systemMessage,
                    requestSettings,
                    token);
            }

            /// <summary>
            /// Steering pass-through; the token is forwarded to the grain here, unlike the
            /// question-answer calls in the other adapters.
            /// </summary>
            public Task<SteerDeliveryResult> SteerAsync(string steerId, string text, CancellationToken cancellationToken = default)
            {
                return CodebuddyCliExecutor.SteerAsync(steerId, text, cancellationToken);
            }
        }

        /// <summary>
        /// OpenCode adapter, built the same way as the Codex one: two stream pass-throughs plus
        /// question-answer and steer pass-throughs, with cancel bound to the grain.
        /// </summary>
        private sealed class OpenCodeExecutorStreamGrainAdapter(IOpenCodeGrain OpenCodeExecutor)
            : ExecutorStreamGrainAdapterBase<OpenCodeResponse>(OpenCodeExecutor.CancelAsync), IExecutorStreamGrain
        {
            protected override AIProviderType ExecutorType => AIProviderType.OpenCodeCli;
            protected override string ProviderName => AIProviderType.OpenCodeCli.ToString();
            protected override string ModelName => "opencode-cli";
            protected override string DebugPlatform => "opencode";

            protected override IAsyncEnumerable<OpenCodeResponse> ExecuteCoreAsync(
                string message,
                string? heroId,
                CancellationToken token,
                string? executionMessageId,
                string? systemMessage,
                Dictionary<string, string>? requestSettings)
            {
                return OpenCodeExecutor.ExecuteCommandStreamAsync(
                    message,
                    heroId,
                    executionMessageId,
                    systemMessage,
                    requestSettings,
                    token);
            }

            protected override IAsyncEnumerable<OpenCodeResponse> RunEditCoreAsync(
                string message,
                string? heroId,
                CancellationToken token,
                string? executionMessageId,
                string? systemMessage,
                Dictionary<string, string>? requestSettings)
            {
                return OpenCodeExecutor.RunEditAsync(
                    message,
                    heroId,
                    executionMessageId,
                    systemMessage,
                    requestSettings,
                    token);
            }

            /// <summary>
            /// Answers are forwarded without the cancellation token, so cancelling the caller does
            /// not reach the grain call.
            /// </summary>
            public Task<UserQuestionDeliveryResult> AnswerUserQuestionAsync(
                string questionId,
                List<ExecutorUserQuestionAnswer> answers,
                CancellationToken cancellationToken = default)
            {
                return OpenCodeExecutor.AnswerUserQuestionAsync(questionId, answers);
            }

            public Task<SteerDeliveryResult> SteerAsync(string steerId, string text, CancellationToken cancellationToken = default)
            {
                return OpenCodeExecutor.SteerAsync(steerId, text, cancellationToken);
            }
        }

        /// <summary>
        /// GitHub Copilot adapter; same shape as OpenCode, with both interactive calls exposed.
        /// </summary>
        private sealed class GitHubCopilotExecutorStreamGrainAdapter(IGitHubCopilotGrain GitHubCopilotExecutor)
            : ExecutorStreamGrainAdapterBase<GitHubCopilotResponse>(GitHubCopilotExecutor.CancelAsync), IExecutorStreamGrain
        {
            protected override AIProviderType ExecutorType => AIProviderType.GitHubCopilot;
            protected override string ProviderName => AIProviderType.GitHubCopilot.ToString();
            protected override string ModelName => "github-copilot-cli";
            protected override string DebugPlatform => "github-copilot";

            protected override IAsyncEnumerable<GitHubCopilotResponse> ExecuteCoreAsync(
                string message,
                string? heroId,
                CancellationToken token,
                string? executionMessageId,
                string? systemMessage,
                Dictionary<string, string>? requestSettings)
            {
                return GitHubCopilotExecutor.ExecuteCommandStreamAsync(
                    message,
                    heroId,
                    executionMessageId,
                    systemMessage,
                    requestSettings,
                    token);
            }

            protected override IAsyncEnumerable<GitHubCopilotResponse> RunEditCoreAsync(
                string message,
                string? heroId,
                CancellationToken token,
                string? executionMessageId,
                string? systemMessage,
                Dictionary<string, string>? requestSettings)
            {
                return GitHubCopilotExecutor.RunEditAsync(
                    message,
                    heroId,
                    executionMessageId,
                    systemMessage,
                    requestSettings,
                    token);
            }

            public Task<UserQuestionDeliveryResult> AnswerUserQuestionAsync(
                string questionId,
                List<ExecutorUserQuestionAnswer> answers,
                CancellationToken cancellationToken = default)
            {
                return GitHubCopilotExecutor.AnswerUserQuestionAsync(questionId, answers);
            }

            public Task<SteerDeliveryResult> SteerAsync(string steerId, string text, CancellationToken cancellationToken = default)
            {
                return GitHubCopilotExecutor.SteerAsync(steerId, text, cancellationToken);
            }
        }

        /// <summary>
        /// Hermes adapter: it does not list IExecutorStreamGrain itself and defines only the two
        /// stream methods, so its interface surface is exactly what the base class provides.
        /// </summary>
        private sealed class HermesExecutorStreamGrainAdapter(IHermesGrain HermesExecutor)
            : ExecutorStreamGrainAdapterBase<HermesResponse>(HermesExecutor.CancelAsync)
        {
            protected override AIProviderType ExecutorType => AIProviderType.HermesCli;
            protected override string ProviderName => AIProviderType.HermesCli.ToString();
            protected override string ModelName => "hermes-cli";
            protected override string DebugPlatform => "hermes";

            protected override IAsyncEnumerable<HermesResponse> ExecuteCoreAsync(
                string message,
                string? heroId,
                CancellationToken token,
                string? executionMessageId,
                string? systemMessage,
                Dictionary<string, string>? requestSettings)
            {
                return HermesExecutor.ExecuteCommandStreamAsync(
                    message,
                    heroId,
                    executionMessageId,
                    systemMessage,
                    requestSettings,
                    token);
            }

            protected override IAsyncEnumerable<HermesResponse> RunEditCoreAsync(
                string message,
                string? heroId,
                CancellationToken token,
                string? executionMessageId,
                string? systemMessage,
                Dictionary<string, string>? requestSettings)
            {
                return HermesExecutor.RunEditAsync(
                    message,
                    heroId,
                    executionMessageId,
                    systemMessage,
                    requestSettings,
                    token);
            }
        }

        /// <summary>
        /// Qoder adapter, stream-only like Hermes; the base supplies retry, envelopes and
        /// cancellation.
        /// </summary>
        private sealed class QoderExecutorStreamGrainAdapter(IQoderGrain QoderExecutor)
            : ExecutorStreamGrainAdapterBase<QoderResponse>(QoderExecutor.CancelAsync)
        {
            protected override AIProviderType ExecutorType => AIProviderType.QoderCli;
            protected override string ProviderName => AIProviderType.QoderCli.ToString();
            protected override string ModelName => "qoder-cli";
            protected override string DebugPlatform => "qoder";

            protected override IAsyncEnumerable<QoderResponse> ExecuteCoreAsync(
                string message,
                string? heroId,
                CancellationToken token,
                string? executionMessageId,
                string? systemMessage,
                Dictionary<string, string>? requestSettings)
            {
                return QoderExecutor.ExecuteCommandStreamAsync(
                    message,
                    heroId,
                    executionMessageId,
                    systemMessage,
                    requestSettings,
                    token);
            }

            protected override IAsyncEnumerable<QoderResponse> RunEditCoreAsync(
                string message,
                string? heroId,
                CancellationToken token,
                string? executionMessageId,
                string? systemMessage,
                Dictionary<string, string>? requestSettings)
            {
                return QoderExecutor.RunEditAsync(
                    message,
                    heroId,
                    executionMessageId,
                    systemMessage,
                    requestSettings,
                    token);
            }
        }

        /// <summary>
        /// Kiro adapter, stream-only like Hermes.
        /// </summary>
        private sealed class KiroExecutorStreamGrainAdapter(IKiroGrain KiroExecutor)
            : ExecutorStreamGrainAdapterBase<KiroResponse>(KiroExecutor.CancelAsync)
        {
            protected override AIProviderType ExecutorType => AIProviderType.KiroCli;
            /// <summary>
            /// The only adapter that builds its provider label with ToStringValue rather than
            /// ToString, so its label can differ from the enum member name.
            /// </summary>
            protected override string ProviderName => AIProviderType.KiroCli.ToStringValue();
            protected override string ModelName => "kiro-cli";
            protected override string DebugPlatform => "kiro";

            protected override IAsyncEnumerable<KiroResponse> ExecuteCoreAsync(
                string message,
                string? heroId,
                CancellationToken token,
                string? executionMessageId,
                string? systemMessage,
                Dictionary<string, string>? requestSettings)
            {
                return KiroExecutor.ExecuteCommandStreamAsync(
                    message,
                    heroId,
                    executionMessageId,
                    systemMessage,
                    requestSettings,
                    token);
            }

            protected override IAsyncEnumerable<KiroResponse> RunEditCoreAsync(
                string message,
                string? heroId,
                CancellationToken token,
                string? executionMessageId,
                string? systemMessage,
                Dictionary<string, string>? requestSettings)
            {
                return KiroExecutor.RunEditAsync(
                    message,
                    heroId,
                    executionMessageId,
                    systemMessage,
                    requestSettings,
                    token);
            }
        }

        /// <summary>
        /// Kimi adapter, stream-only; its labels all come from the overrides below.
        /// </summary>
        private sealed class KimiExecutorStreamGrainAdapter(IKimiGrain KimiExecutor)
            : ExecutorStreamGrainAdapterBase<KimiResponse>(KimiExecutor.CancelAsync)
        {
            protected override AIProviderType ExecutorType => AIProviderType.KimiCli;
            protected override string ProviderName => AIProviderType.KimiCli.ToString();
            protected override string ModelName => "kimi-cli";
            protected override string DebugPlatform => "kimi";

            protected override IAsyncEnumerable<KimiResponse> ExecuteCoreAsync(
                string message,
                string? heroId,
                CancellationToken token,
                string? executionMessageId,
                string? systemMessage,
                Dictionary<string, string>? requestSettings)
            {
                return KimiExecutor.ExecuteCommandStreamAsync(
                    message,
                    heroId,
                    executionMessageId,
                    systemMessage,
                    requestSettings,
                    token);
            }

            protected override IAsyncEnumerable<KimiResponse> RunEditCoreAsync(
                string message,
                string? heroId,
                CancellationToken token,
                string? executionMessageId,
                string? systemMessage,
                Dictionary<string, string>? requestSettings)
            {
                return KimiExecutor.RunEditAsync(
                    message,
                    heroId,
                    executionMessageId,
                    systemMessage,
                    requestSettings,
                    token);
            }
        }

        /// <summary>
        /// Junie adapter, stream-only; it follows the same pattern as Hermes.
        /// </summary>
        private sealed class JunieExecutorStreamGrainAdapter(IJunieGrain JunieExecutor)
            : ExecutorStreamGrainAdapterBase<JunieResponse>(JunieExecutor.CancelAsync)
        {
            protected override AIProviderType ExecutorType => AIProviderType.JunieCli;
            protected override string ProviderName => AIProviderType.JunieCli.ToString();
            protected override string ModelName => "junie-cli";
            protected override string DebugPlatform => "junie";

            protected override IAsyncEnumerable<JunieResponse> ExecuteCoreAsync(
                string message,
                string? heroId,
                CancellationToken token,
                string? executionMessageId,
                string? systemMessage,
                Dictionary<string, string>? requestSettings)
            {
                return JunieExecutor.ExecuteCommandStreamAsync(
                    message,
                    heroId,
                    executionMessageId,
                    systemMessage,
                    requestSettings,
                    token);
            }

            protected override IAsyncEnumerable<JunieResponse> RunEditCoreAsync(
                string message,
                string? heroId,
                CancellationToken token,
                string? executionMessageId,
                string? systemMessage,
                Dictionary<string, string>? requestSettings)
            {
                return JunieExecutor.RunEditAsync(
                    message,
                    heroId,
                    executionMessageId,
                    systemMessage,
                    requestSettings,
                    token);
            }
        }

        /// <summary>
        /// Dsh adapter, stream-only; it follows the same pattern as Hermes.
        /// </summary>
        private sealed class DshExecutorStreamGrainAdapter(IDshGrain DshExecutor)
            : ExecutorStreamGrainAdapterBase<DshResponse>(DshExecutor.CancelAsync)
        {
            protected override AIProviderType ExecutorType => AIProviderType.DshCli;
            protected override string ProviderName => AIProviderType.DshCli.ToString();
            protected override string ModelName => "dsh-cli";
            protected override string DebugPlatform => "dsh";

            protected override IAsyncEnumerable<DshResponse> ExecuteCoreAsync(
                string message,
                string? heroId,
                CancellationToken token,
                string? executionMessageId,
                string? systemMessage,
                Dictionary<string, string>? requestSettings)
            {
                return DshExecutor.ExecuteCommandStreamAsync(
                    message,
                    heroId,
                    executionMessageId,
                    systemMessage,
                    requestSettings,
                    token);
            }

            protected override IAsyncEnumerable<DshResponse> RunEditCoreAsync(
                string message,
                string? heroId,
                CancellationToken token,
                string? executionMessageId,
                string? systemMessage,
                Dictionary<string, string>? requestSettings)
            {
                return DshExecutor.RunEditAsync(
                    message,
                    heroId,
                    executionMessageId,
                    systemMessage,
                    requestSettings,
                    token);
            }
        }

        /// <summary>
        /// Gemini adapter, stream-only; it follows the same pattern as Hermes.
        /// </summary>
        private sealed class GeminiExecutorStreamGrainAdapter(IGeminiGrain GeminiExecutor)
            : ExecutorStreamGrainAdapterBase<GeminiResponse>(GeminiExecutor.CancelAsync)
        {
            protected override AIProviderType ExecutorType => AIProviderType.GeminiCli;
            protected override string ProviderName => AIProviderType.GeminiCli.ToString();
            protected override string ModelName => "gemini-cli";
            protected override string DebugPlatform => "gemini";

            protected override IAsyncEnumerable<GeminiResponse> ExecuteCoreAsync(
                string message,
                string? heroId,
                CancellationToken token,
                string? executionMessageId,
                string? systemMessage,
                Dictionary<string, string>? requestSettings)
            {
                return GeminiExecutor.ExecuteCommandStreamAsync(
                    message,
                    heroId,
                    executionMessageId,
                    systemMessage,
                    requestSettings,
                    token);
            }

            protected override IAsyncEnumerable<GeminiResponse> RunEditCoreAsync(
                string message,
                string? heroId,
                CancellationToken token,
                string? executionMessageId,
                string? systemMessage,
                Dictionary<string, string>? requestSettings)
            {
                return GeminiExecutor.RunEditAsync(
                    message,
                    heroId,
                    executionMessageId,
                    systemMessage,
                    requestSettings,
                    token);
            }
        }

        /// <summary>
        /// DeepAgents adapter, stream-only; it follows the same pattern as Hermes.
        /// </summary>
        private sealed class DeepAgentsExecutorStreamGrainAdapter(IDeepAgentsGrain DeepAgentsExecutor)
            : ExecutorStreamGrainAdapterBase<DeepAgentsResponse>(DeepAgentsExecutor.CancelAsync)
        {
            protected override AIProviderType ExecutorType => AIProviderType.DeepAgentsCli;
            protected override string ProviderName => AIProviderType.DeepAgentsCli.ToString();
            protected override string ModelName => "deepagents-cli";
            protected override string DebugPlatform => "deepagents";

            protected override IAsyncEnumerable<DeepAgentsResponse> ExecuteCoreAsync(
                string message,
                string? heroId,
                CancellationToken token,
                string? executionMessageId,
                string? systemMessage,
                Dictionary<string, string>? requestSettings)
            {
                return DeepAgentsExecutor.ExecuteCommandStreamAsync(
                    message,
                    heroId,
                    executionMessageId,
                    systemMessage,
                    requestSettings,
                    token);
            }

            protected override IAsyncEnumerable<DeepAgentsResponse> RunEditCoreAsync(
                string message,
                string? heroId,
                CancellationToken token,
                string? executionMessageId,
                string? systemMessage,
                Dictionary<string, string>? requestSettings)
            {
                return DeepAgentsExecutor.RunEditAsync(
                    message,
                    heroId,
                    executionMessageId,
                    systemMessage,
                    requestSettings,
                    token);
            }
        }

        /// <summary>
        /// Pi adapter with both interactive calls, built like the Codex adapter, and interface
        /// members re-declared for them.
        /// </summary>
        private sealed class PiExecutorStreamGrainAdapter(IPiGrain PiExecutor)
            : ExecutorStreamGrainAdapterBase<PiResponse>(PiExecutor.CancelAsync), IExecutorStreamGrain
        {
            protected override AIProviderType ExecutorType => AIProviderType.PiCli;
            protected override string ProviderName => AIProviderType.PiCli.ToString();
            protected override string ModelName => "pi-cli";
            protected override string DebugPlatform => "pi";

            protected override IAsyncEnumerable<PiResponse> ExecuteCoreAsync(
                string message,
                string? heroId,
                CancellationToken token,
                string? executionMessageId,
                string? systemMessage,
                Dictionary<string, string>? requestSettings)
            {
                return PiExecutor.ExecuteCommandStreamAsync(
                    message,
                    heroId,
                    executionMessageId,
                    systemMessage,
                    requestSettings,
                    token);
            }

            protected override IAsyncEnumerable<PiResponse> RunEditCoreAsync(
                string message,
                string? heroId,
                CancellationToken token,
                string? executionMessageId,
                string? systemMessage,
                Dictionary<string, string>? requestSettings)
            {
                return PiExecutor.RunEditAsync(
                    message,
                    heroId,
                    executionMessageId,
                    systemMessage,
                    requestSettings,
                    token);
            }

            public Task<UserQuestionDeliveryResult> AnswerUserQuestionAsync(
                string questionId,
                List<ExecutorUserQuestionAnswer> answers,
                CancellationToken cancellationToken = default)
            {
                return PiExecutor.AnswerUserQuestionAsync(questionId, answers);
            }

            public Task<SteerDeliveryResult> SteerAsync(string steerId, string text, CancellationToken cancellationToken = default)
            {
                return PiExecutor.SteerAsync(steerId, text, cancellationToken);
            }
        }

        /// <summary>
        /// Omp adapter with both interactive calls, built like the Codex adapter.
        /// </summary>
        private sealed class OmpExecutorStreamGrainAdapter(IOmpGrain OmpExecutor)
            : ExecutorStreamGrainAdapterBase<OmpResponse>(OmpExecutor.CancelAsync), IExecutorStreamGrain
        {
            protected override AIProviderType ExecutorType => AIProviderType.OmpCli;
            protected override string ProviderName => AIProviderType.OmpCli.ToString();
            protected override string ModelName => "omp-cli";
            protected override string DebugPlatform => "omp";

            protected override IAsyncEnumerable<OmpResponse> ExecuteCoreAsync(
                string message,
                string? heroId,
                CancellationToken token,
                string? executionMessageId,
                string? systemMessage,
                Dictionary<string, string>? requestSettings)
            {
                return OmpExecutor.ExecuteCommandStreamAsync(
                    message,
                    heroId,
                    executionMessageId,
                    systemMessage,
                    requestSettings,
                    token);
            }

            protected override IAsyncEnumerable<OmpResponse> RunEditCoreAsync(
                string message,
                string? heroId,
                CancellationToken token,
                string? executionMessageId,
                string? systemMessage,
                Dictionary<string, string>? requestSettings)
            {
                return OmpExecutor.RunEditAsync(
                    message,
                    heroId,
                    executionMessageId,
                    systemMessage,
                    requestSettings,
                    token);
            }

            public Task<UserQuestionDeliveryResult> AnswerUserQuestionAsync(
                string questionId,
                List<ExecutorUserQuestionAnswer> answers,
                CancellationToken cancellationToken = default)
            {
                return OmpExecutor.AnswerUserQuestionAsync(questionId, answers);
            }

            public Task<SteerDeliveryResult> SteerAsync(string steerId, string text, CancellationToken cancellationToken = default)
            {
                return OmpExecutor.SteerAsync(steerId, text, cancellationToken);
            }
        }

        /// <summary>
        /// Shared base for all adapters. The new() constraint lets it create its own TResponse
        /// instances for synthetic error and retry-status events, and the ExecutorResponse
        /// constraint gives it Type, Content and the error fields it reads when sorting a response
        /// into normal output or a terminal failure.
        /// </summary>
        private abstract class ExecutorStreamGrainAdapterBase<TResponse> : IExecutorStreamGrain
            where TResponse : ExecutorResponse, new()
        {
            /// <summary>
            /// Cancel delegate bound at construction to a concrete grain; the adapter keeps no
            /// other state, so one instance can serve several streams.
            /// </summary>
            private readonly Func<Task> _cancelAsync;

            /// <summary>
            /// Takes the grain's CancelAsync as a delegate so that the base never needs the grain's
            /// type.
            /// </summary>
            protected ExecutorStreamGrainAdapterBase(Func<Task> cancelAsync)
            {
                _cancelAsync = cancelAsync;
            }

            /// <summary>
            /// Picks the retry settings in ResolveExecutionSnapshot and the failure classifier in
            /// ClassifyTerminalFailure, so it must match the wrapped grain.
            /// </summary>
            protected abstract AIProviderType ExecutorType { get; }
            protected abstract string ProviderName { get; }
            protected abstract string ModelName { get; }
            protected abstract string DebugPlatform { get; }

            /// <summary>
            /// Must return a fresh, not-yet-started stream on each call, because a retry calls it
            /// again and enumerates the result from the start.
            /// </summary>
            protected abstract IAsyncEnumerable<TResponse> ExecuteCoreAsync(
                string message,
                string? heroId,
                CancellationToken token,
                string? executionMessageId,
                string? systemMessage,
                Dictionary<string, string>? requestSettings);

            /// <summary>
            /// Same contract as ExecuteCoreAsync, for edit runs.
            /// </summary>
            protected abstract IAsyncEnumerable<TResponse> RunEditCoreAsync(
                string message,
                string? heroId,
                CancellationToken token,
                string? executionMessageId,
                string? systemMessage,
                Dictionary<string, string>? requestSettings);

            /// <summary>
            /// Public streaming entry point. Because this is an async iterator, nothing runs until
            /// the caller starts enumerating; [EnumeratorCancellation] merges the token with any
            /// token given to GetAsyncEnumerator.
            /// </summary>
            public async IAsyncEnumerable<ExecutorStreamEnvelope> ExecuteStreamAsync(
                string message,
                string? heroId = null,
                [EnumeratorCancellation] CancellationToken token = default,
                string? executionMessageId = null,
                string? systemMessage = null,
                Dictionary<string, string>? requestSettings = null)
            {
                // Retry settings are resolved once per call from the request settings, so every
                // attempt of this run uses the same limits and delays.
                var snapshot = ExecutorRetrySupport.ResolveExecutionSnapshot(requestSettings, ExecutorType);

                // The lambda captures the original arguments, so each retry resends the same
                // message, heroId, executionMessageId, system message and settings.
                await foreach (var response in ExecuteWithRetryAsync(
                                   attemptToken => ExecuteCoreAsync(
                                       message,
                                       heroId,
                                       attemptToken,
                                       executionMessageId,
                                       systemMessage,
                                       requestSettings),
                                   snapshot,
                                   token))
                {
                    // Every item, including synthetic Retrying and Exhausted statuses and the
                    // final error, is wrapped with the same metadata and executionMessageId.
                    yield return CreateEnvelope(response, executionMessageId);
                }
            }

            /// <summary>
            /// Edit-mode entry point. It matches ExecuteStreamAsync step for step except that it
            /// calls RunEditCoreAsync per attempt.
            /// </summary>
            public async IAsyncEnumerable<ExecutorStreamEnvelope> RunEditAsync(
                string message,
                string? heroId = null,
                [EnumeratorCancellation] CancellationToken token = default,
                string? executionMessageId = null,
                string? systemMessage = null,
                Dictionary<string, string>? requestSettings = null)
            {
                // Resolved per call with the same executor type, so edit runs and normal runs
                // share retry settings.
                var snapshot = ExecutorRetrySupport.ResolveExecutionSnapshot(requestSettings, ExecutorType);

                await foreach (var response in ExecuteWithRetryAsync(
                                   attemptToken => RunEditCoreAsync(
                                       message,
                                       heroId,
                                       attemptToken,
                                       executionMessageId,
                                       systemMessage,
                                       requestSettings),
                                   snapshot,
                                   token))
                {
                    yield return CreateEnvelope(response, executionMessageId);
                }
            }

            /// <summary>
            /// Invokes the grain-bound delegate; it does not touch any stream this adapter is
            /// enumerating.
            /// </summary>
            public Task CancelAsync()
            {
                return _cancelAsync();
            }

            /// <summary>
            /// Retry loop over whole attempts. Responses are streamed live, so on a retry the
            /// consumer may already hold partial output from the failed attempt, followed by a
            /// Retrying status and then the new attempt's output from the start. An attempt that
            /// ends with no error ends the whole stream.
            /// </summary>
            private async IAsyncEnumerable<TResponse> ExecuteWithRetryAsync(
                Func<CancellationToken, IAsyncEnumerable<TResponse>> executeAttempt,
                ProviderErrorAutoRetryExecutionSnapshot snapshot,
                [EnumeratorCancellation] CancellationToken token)
            {
                // Counts retries already announced; it serves both as the limit check and as the
                // attempt number shown in statuses.
                var publishedRetryCount = 0;

                while (true)
                {
                    // Taken per attempt so a synthetic error reports only this attempt's duration.
                    var attemptStartedAt = DateTime.UtcNow;
                    // Null means the attempt has not failed; this is reset on each outer pass so
                    // an earlier failure cannot leak into a later attempt.
                    var terminalSeen = default(TResponse);
                    var terminalDiagnostic = default(string?);

                    // The using declaration is scoped to the loop body, so the enumerator is
                    // disposed when the attempt ends, before the delay and before the next
                    // attempt. Exceptions thrown while creating it fall outside the try below and
                    // reach the caller directly.
                    await using var enumerator = executeAttempt(token).GetAsyncEnumerator(token);

                    while (true)
                    {
                        TResponse response;

                        try
                        {
                            // MoveNextAsync is wrapped on its own because yield return cannot
                            // appear inside a try with catch clauses; the response is copied out
                            // and yielded after the try.
                            if (!await enumerator.MoveNextAsync())
                            {
                                break;
                            }

                            response = enumerator.Current;
                        }
                        catch (OperationCanceledException)
                        {
                            // Cancellation is rethrown so it never becomes an error response or
                            // triggers a retry; the caller sees the exception.
                            throw;
                        }
                        catch (Exception exception)
                        {
                            // Any other exception ends the attempt as a synthetic Error response,
                            // so thrown failures and reported failures take the same retry path.
                            terminalSeen = BuildTerminalErrorResponse(exception, attemptStartedAt);
                            // Short text used to classify the failure; the full chain goes into
                            // the response content.
                            terminalDiagnostic = BuildDiagnosticSummary(exception);
                            break;
                        }

                        // Error responses are held back, not yielded, so a retryable failure can
                        // be replaced by a retry instead of reaching the consumer.
                        if (response.Type == ExecutorResponseType.Error)
                        {
                            // Any responses the stream would yield after its first Error are never
                            // read; the attempt stops here.
                            terminalSeen = response;
                            terminalDiagnostic = ResolveTerminalDiagnostic(response);
                            break;
                        }

                        // Non-error responses, including the provider's own status events, pass
                        // through at once.
                        yield return response;
                    }

                    // A clean end of stream with no error finishes the whole run; no retry status
                    // is emitted.
                    if (terminalSeen == null)
                    {
                        yield break;
                    }

                    // The stored diagnostic is non-null here: it was set from
                    // BuildDiagnosticSummary or ResolveTerminalDiagnostic, and the latter falls
                    // back to a fixed text. isCancellation is false because cancellations were
                    // rethrown above.
                    var decision = ExecutorRetrySupport.ClassifyTerminalFailure(
                        ExecutorType,
                        terminalDiagnostic!,
                        isCancellation: false);

                    // Retry only when retries are enabled, the classifier allows it and the limit
                    // is not reached. Example with MaxRetries 2: failure 1 makes the count 1 and
                    // retries, failure 2 makes it 2 and retries, and failure 3 fails 2 < 2, so it
                    // falls through.
                    if (snapshot.Enabled &&
                        decision.IsRetryable &&
                        publishedRetryCount < snapshot.MaxRetries)
                    {
                        // Incremented before computing the delay, so the first retry asks for the
                        // delay of attempt 1, not 0.
                        publishedRetryCount++;
                        // The delay schedule belongs to the snapshot; this loop only passes the
                        // 1-based retry number.
                        var delay = snapshot.GetDelayForRetryAttempt(publishedRetryCount);

                        // Announces the retry before waiting, with the delay truncated to whole
                        // milliseconds, so consumers can show the wait.
                        yield return CreateStatusResponse(
                            snapshot,
                            ExecutorRetryState.Retrying,
                            publishedRetryCount,
                            decision.Reason,
                            decision.Diagnostic,
                            (int)delay.TotalMilliseconds);

                        // A cancel during the wait throws from Task.Delay and ends the stream with
                        // no final error response.
                        await Task.Delay(delay, token);
                        // Starts a fresh attempt with new timing and terminal state; the failed
                        // attempt's held error is dropped.
                        continue;
                    }

                    // Exhausted is announced only when the run did retry and the last failure was
                    // still retryable. A non-retryable failure after retries, or any failure with
                    // retries disabled, yields just the error.
                    if (snapshot.Enabled &&
                        decision.IsRetryable &&
                        publishedRetryCount > 0)
                    {
                        // No delay is passed, so the status carries none; the count is the number
                        // of retries made, for example 2 when MaxRetries is 2.
                        yield return CreateStatusResponse(
                            snapshot,
                            ExecutorRetryState.Exhausted,
                            publishedRetryCount,
                            decision.Reason,
                            decision.Diagnostic);
                    }

                    // The held error is always the last item of a failed run, whether it came from
                    // the provider or was built from an exception.
                    yield return terminalSeen;
                    yield break;
                }
            }

            /// <summary>
            /// Builds an Error response from a caught exception: Content holds the full chain, one
            /// line per exception, while ErrorMessage and ErrorSummary both hold the short
            /// first-and-root summary.
            /// </summary>
            private TResponse BuildTerminalErrorResponse(Exception exception, DateTime startedAtUtc)
            {
                var diagnostic = BuildDiagnosticContent(exception);
                var summary = BuildDiagnosticSummary(exception);

                // The duration is clamped to zero so that a backwards clock step cannot yield a
                // negative value; it and the timestamp each read the clock separately.
                return new TResponse
                {
                    Type = ExecutorResponseType.Error,
                    Content = diagnostic,
                    ErrorMessage = summary,
                    ErrorSummary = summary,
                    DurationMs = (int)Math.Max(0, (DateTime.UtcNow - startedAtUtc).TotalMilliseconds),
                    EventTimestampUtc = DateTime.UtcNow
                };
            }

            /// <summary>
            /// Builds a Status response carrying structured retry details; delayMilliseconds stays
            /// null except for Retrying.
            /// </summary>
            private TResponse CreateStatusResponse(
                ProviderErrorAutoRetryExecutionSnapshot snapshot,
                ExecutorRetryState state,
                int attempt,
                string reason,
                string diagnostic,
                int? delayMilliseconds = null)
            {
                // ExecutorRetrySupport builds the payload, including the Summary used as the
                // visible content.
                var retryStatus = ExecutorRetrySupport.CreateRetryStatus(
                    snapshot,
                    state,
                    attempt,
                    reason,
                    diagnostic,
                    delayMilliseconds);

                // Content repeats the status summary, so consumers that read only Content still
                // see a readable line.
                return new TResponse
                {
                    Type = ExecutorResponseType.Status,
                    Content = retryStatus.Summary,
                    RetryStatus = retryStatus,
                    EventTimestampUtc = DateTime.UtcNow
                };
            }

            /// <summary>
            /// Wraps one response with this adapter's fixed labels; Kind is always Executor here.
            /// </summary>
            private ExecutorStreamEnvelope CreateEnvelope(TResponse response, string? executionMessageId)
            {
                return new ExecutorStreamEnvelope
                {
                    Kind = ExecutorStreamEnvelopeKind.Executor,
                    ExecutorResponse = response,
                    ProviderName = ProviderName,
                    ModelName = ModelName,
                    DebugPlatform = DebugPlatform,
                    ExecutionMessageId = executionMessageId
                };
            }

            /// <summary>
            /// Picks the first non-blank text, from the most specific field to the least. Example:
            /// ErrorMessage null, ErrorSummary " rate limited " gives "rate limited"; if all five
            /// are blank it returns "terminal failure".
            /// </summary>
            private static string ResolveTerminalDiagnostic(TResponse response)
            {
                return FirstNonEmpty(
                           response.ErrorMessage,
                           response.ErrorSummary,
                           response.Content,
                           response.ErrorPayload?.Content,
                           response.ResultPayload?.Content)
                       ?? "terminal failure";
            }

            /// <summary>
            /// Builds a one-line summary from the outer and innermost messages only. Example:
            /// InvalidOperationException("Stream failed") wrapping IOException("Pipe closed") gives
            /// "Stream failed | Root cause: Pipe closed"; middle exceptions in a longer chain are
            /// left out.
            /// </summary>
            private static string BuildDiagnosticSummary(Exception exception)
            {
                var messages = EnumerateExceptionMessages(exception).ToList();
                // Fallback to the exception's type name when the message list is empty.
                if (messages.Count == 0)
                {
                    return exception.GetType().Name;
                }

                if (messages.Count == 1)
                {
                    return messages[0];
                }

                // Index ^1 is the innermost exception, since the chain is listed outer-first.
                return $"{messages[0]} | Root cause: {messages[^1]}";
            }

            /// <summary>
            /// Lists the whole InnerException chain, one "TypeName: message" segment per exception
            /// with the outermost first, for the error response's Content.
            /// </summary>
            private static string BuildDiagnosticContent(Exception exception)
            {
                var builder = new StringBuilder();

                foreach (var current in EnumerateExceptionSegments(exception))
                {
                    if (builder.Length > 0)
                    {
                        // The separator is added only between segments, so there is no leading or
                        // trailing newline; AppendLine uses the platform newline even though
                        // messages were normalized to \n.
                        builder.AppendLine();
                    }

                    builder.Append(current);
                }

                // Falls back to the type name only when no segments were appended.
                return builder.Length == 0
                    ? exception.GetType().Name
                    : builder.ToString();
            }

            /// <summary>
            /// Lazily yields normalized messages for the chain, outermost first, skipping any that
            /// come out blank.
            /// </summary>
            private static IEnumerable<string> EnumerateExceptionMessages(Exception exception)
            {
                foreach (var current in EnumerateExceptions(exception))
                {
                    var message = NormalizeExceptionMessage(current);
                    if (!string.IsNullOrWhiteSpace(message))
                    {
                        yield return message;
                    }
                }
            }

            /// <summary>
            /// Yields one labelled segment per exception in the chain; unlike
            /// EnumerateExceptionMessages it never skips an entry.
            /// </summary>
            private static IEnumerable<string> EnumerateExceptionSegments(Exception exception)
            {
                foreach (var current in EnumerateExceptions(exception))
                {
                    var message = NormalizeExceptionMessage(current);
                    // The check uses the already-normalized message, so the type-name-only branch
                    // is taken only when normalization gives a blank string.
                    yield return string.IsNullOrWhiteSpace(message)
                        ? current.GetType().Name
                        : $"{current.GetType().Name}: {message}";
                }
            }

            /// <summary>
            /// Walks InnerException links from the given exception down to the innermost;
            /// AggregateException siblings beyond the first inner exception are not visited.
            /// </summary>
            private static IEnumerable<Exception> EnumerateExceptions(Exception exception)
            {
                for (Exception? current = exception; current != null; current = current.InnerException)
                {
                    yield return current;
                }
            }

            /// <summary>
            /// Converts \r\n to \n and trims; a blank message is replaced by the type name, so the
            /// result is never blank.
            /// </summary>
            private static string NormalizeExceptionMessage(Exception exception)
            {
                return string.IsNullOrWhiteSpace(exception.Message)
                    ? exception.GetType().Name
                    : exception.Message.Replace("\r\n", "\n").Trim();
            }

            /// <summary>
            /// Returns the first value that is not null or whitespace, trimmed, in argument order;
            /// null if none qualify, which callers replace with their own fallback.
            /// </summary>
            private static string? FirstNonEmpty(params string?[] values)
            {
                foreach (var value in values)
                {
                    if (!string.IsNullOrWhiteSpace(value))
                    {
                        return value.Trim();
                    }
                }

                return null;
            }
        }
    }
}

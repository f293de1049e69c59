using System.Collections.Generic;
using Orleans;
using Orleans.Concurrency;

namespace CalsaBex.Orleans;

/// <summary>
/// Claude実行Grain
/// </summary>
[Alias("PCode.Orleans.IClaudeCodeInteropGrain")]
public interface IClaudeCodeGrain : IGrainWithStringKey
{
    /// <summary>
    /// Execute a command and stream the response
    /// </summary>
    /// <param name="command">Command to execute</param>
    /// <param name="heroId">Hero ID for circuit breaker tracking (Action Authority, WebSocket streaming)</param>
    /// <param name="executionMessageId">Frontend message id for trace correlation across split execution paths.</param>
    /// <param name="systemMessage">Optional system prompt / proposal context. Omit or pass null to load the selected proposal on the server.</param>
    /// <param name="token">Cancellation token</param>
    /// <returns>Async enumerable of streaming responses</returns>
    [Alias("ExecuteCommandStreamAsync")]
    [ResponseTimeout("02:00:00")]
    IAsyncEnumerable<ClaudeCodeResponse> ExecuteCommandStreamAsync(
        string command,
        string? heroId = null,
        string? executionMessageId = null,
        string? systemMessage = null,
        Dictionary<string, string>? requestSettings = null,
        CancellationToken token = default);

    /// <summary>
    /// Runs Claude in editable mode and streams the response.
    /// </summary>
    /// <param name="command">Edit instruction or requested change content</param>
    /// <param name="heroId">Hero ID for circuit breaker tracking</param>
    /// <param name="executionMessageId">Frontend message id for trace correlation across split execution paths.</param>
    /// <param name="systemMessage">Optional system prompt / proposal context. Omit or pass null to load the selected proposal on the server.</param>
    /// <param name="token">Cancellation token</param>
    /// <returns>Async enumerable of streaming responses</returns>
    [Alias("RunEditAsync")]
    [ResponseTimeout("02:00:00")]
    IAsyncEnumerable<ClaudeCodeResponse> RunEditAsync(
        string command,
        string? heroId = null,
        string? executionMessageId = null,
        string? systemMessage = null,
        Dictionary<string, string>? requestSettings = null,
        CancellationToken token = default);

    /// <summary>
    /// Cancel the current execution
    /// </summary>
    /// <returns>Task</returns>
    [Alias("CancelAsync")]
    [OneWay, AlwaysInterleave]
    Task CancelAsync();

    /// <summary>
    /// ユーザー入力待ち中の AI 質問へ回答結果を投入する (request/response)。
    /// AlwaysInterleave: 実行中の処理を進めたまま回答を投入するため排他にしない。
    /// </summary>
    [Alias("AnswerUserQuestionAsync")]
    [AlwaysInterleave]
    Task<UserQuestionDeliveryResult> AnswerUserQuestionAsync(string questionId, List<ExecutorUserQuestionAnswer> answers);

    /// <summary>
    /// 実行中のユーザー追加メッセージを、実行中の Claude へ投入する。
    /// </summary>
    [Alias("SteerAsync")]
    [AlwaysInterleave]
    Task<SteerDeliveryResult> SteerAsync(string steerId, string text);
}

/// <summary>
/// Codex実行Grain
/// </summary>
[Alias("PCode.Orleans.ICodexGrain")]
public interface ICodexGrain : IGrainWithStringKey
{
    /// <summary>
    /// Execute a command and stream the response
    /// </summary>
    /// <param name="command">Command to execute</param>
    /// <param name="heroId">Hero ID for circuit breaker tracking (Action Authority, WebSocket streaming)</param>
    /// <param name="executionMessageId">Frontend message id for trace correlation across split execution paths.</param>
    /// <param name="systemMessage">Optional system prompt / proposal context. Omit or pass null to load the selected proposal on the server.</param>
    /// <param name="token">Cancellation token</param>
    /// <returns>Async enumerable of streaming responses</returns>
    [Alias("ExecuteCommandStreamAsync")]
    [ResponseTimeout("02:00:00")]
    IAsyncEnumerable<CodexResponse> ExecuteCommandStreamAsync(
        string command,
        string? heroId = null,
        string? executionMessageId = null,
        string? systemMessage = null,
        Dictionary<string, string>? requestSettings = null,
        CancellationToken token = default);

    /// <summary>
    /// Runs Codex in editable mode and streams the response.
    /// </summary>
    /// <param name="command">Edit instruction or requested change content</param>
    /// <param name="heroId">Hero ID for circuit breaker tracking</param>
    /// <param name="executionMessageId">Frontend message id for trace correlation across split execution paths.</param>
    /// <param name="systemMessage">Optional system prompt / proposal context. Omit or pass null to load the selected proposal on the server.</param>
    /// <param name="token">Cancellation token</param>
    /// <returns>Async enumerable of streaming responses</returns>
    [Alias("RunEditAsync")]
    [ResponseTimeout("02:00:00")]
    IAsyncEnumerable<CodexResponse> RunEditAsync(
        string command,
        string? heroId = null,
        string? executionMessageId = null,
        string? systemMessage = null,
        Dictionary<string, string>? requestSettings = null,
        CancellationToken token = default);

    /// <summary>
    /// Cancel the current execution
    /// </summary>
    /// <returns>Task</returns>
    [Alias("CancelAsync")]
    [OneWay, AlwaysInterleave]
    Task CancelAsync();

    /// <summary>
    /// ユーザー入力待ち中の AI 質問へ回答結果を投入する (request/response)。
    /// AlwaysInterleave: 実行中の処理を進めたまま回答を投入するため排他にしない。
    /// </summary>
    [Alias("AnswerUserQuestionAsync")]
    [AlwaysInterleave]
    Task<UserQuestionDeliveryResult> AnswerUserQuestionAsync(string questionId, List<ExecutorUserQuestionAnswer> answers);

    /// <summary>
    /// 実行中のユーザー追加メッセージを、進行中の実行へ注入する。
    /// </summary>
    [Alias("SteerAsync")]
    [AlwaysInterleave]
    Task<SteerDeliveryResult> SteerAsync(string steerId, string text, CancellationToken cancellationToken = default);
}

/// <summary>
/// DeepAgents実行Grain
/// </summary>
[Alias("PCode.Orleans.IDeepAgentsGrain")]
public interface IDeepAgentsGrain : IGrainWithStringKey
{
    /// <summary>
    /// Execute a command and stream the response
    /// </summary>
    /// <param name="command">Command to execute</param>
    /// <param name="heroId">Hero ID for circuit breaker tracking (Action Authority, WebSocket streaming)</param>
    /// <param name="executionMessageId">Frontend message id for trace correlation across split execution paths.</param>
    /// <param name="systemMessage">Optional system prompt / proposal context. Omit or pass null to load the selected proposal on the server.</param>
    /// <param name="token">Cancellation token</param>
    /// <returns>Async enumerable of streaming responses</returns>
    [Alias("ExecuteCommandStreamAsync")]
    [ResponseTimeout("02:00:00")]
    IAsyncEnumerable<DeepAgentsResponse> ExecuteCommandStreamAsync(
        string command,
        string? heroId = null,
        string? executionMessageId = null,
        string? systemMessage = null,
        Dictionary<string, string>? requestSettings = null,
        CancellationToken token = default);

    /// <summary>
    /// Runs DeepAgents in editable mode and streams the response.
    /// </summary>
    /// <param name="command">Edit instruction or requested change content</param>
    /// <param name="heroId">Hero ID for circuit breaker tracking</param>
    /// <param name="executionMessageId">Frontend message id for trace correlation across split execution paths.</param>
    /// <param name="systemMessage">Optional system prompt / proposal context. Omit or pass null to load the selected proposal on the server.</param>
    /// <param name="token">Cancellation token</param>
    /// <returns>Async enumerable of streaming responses</returns>
    [Alias("RunEditAsync")]
    [ResponseTimeout("02:00:00")]
    IAsyncEnumerable<DeepAgentsResponse> RunEditAsync(
        string command,
        string? heroId = null,
        string? executionMessageId = null,
        string? systemMessage = null,
        Dictionary<string, string>? requestSettings = null,
        CancellationToken token = default);

    /// <summary>
    /// Cancel the current execution
    /// </summary>
    /// <returns>Task</returns>
    [Alias("CancelAsync")]
    [OneWay, AlwaysInterleave]
    Task CancelAsync();
}

/// <summary>
/// Codebuddy実行Grain
/// </summary>
[Alias("PCode.Orleans.ICodebuddyGrain")]
public interface ICodebuddyGrain : IGrainWithStringKey
{
    /// <summary>
    /// Execute a command and stream the response
    /// </summary>
    /// <param name="command">Command to execute</param>
    /// <param name="heroId">Hero ID for circuit breaker tracking (Action Authority, WebSocket streaming)</param>
    /// <param name="executionMessageId">Frontend message id for trace correlation across split execution paths.</param>
    /// <param name="systemMessage">Optional system prompt / proposal context. Omit or pass null to load the selected proposal on the server.</param>
    /// <param name="token">Cancellation token</param>
    /// <returns>Async enumerable of streaming responses</returns>
    [Alias("ExecuteCommandStreamAsync")]
    [ResponseTimeout("02:00:00")]
    IAsyncEnumerable<CodebuddyResponse> ExecuteCommandStreamAsync(
        string command,
        string? heroId = null,
        string? executionMessageId = null,
        string? systemMessage = null,
        Dictionary<string, string>? requestSettings = null,
        CancellationToken token = default);

    /// <summary>
    /// Runs Codebuddy in editable mode and streams the response.
    /// </summary>
    /// <param name="command">Edit instruction or requested change content</param>
    /// <param name="heroId">Hero ID for circuit breaker tracking</param>
    /// <param name="executionMessageId">Frontend message id for trace correlation across split execution paths.</param>
    /// <param name="systemMessage">Optional system prompt / proposal context. Omit or pass null to load the selected proposal on the server.</param>
    /// <param name="token">Cancellation token</param>
    /// <returns>Async enumerable of streaming responses</returns>
    [Alias("RunEditAsync")]
    [ResponseTimeout("02:00:00")]
    IAsyncEnumerable<CodebuddyResponse> RunEditAsync(
        string command,
        string? heroId = null,
        string? executionMessageId = null,
        string? systemMessage = null,
        Dictionary<string, string>? requestSettings = null,
        CancellationToken token = default);

    /// <summary>
    /// Cancel the current execution
    /// </summary>
    /// <returns>Task</returns>
    [Alias("CancelAsync")]
    [OneWay, AlwaysInterleave]
    Task CancelAsync();

    /// <summary>
    /// 実行中のユーザー追加メッセージを、進行中の実行へ注入する。
    /// </summary>
    [Alias("SteerAsync")]
    [AlwaysInterleave]
    Task<SteerDeliveryResult> SteerAsync(string steerId, string text, CancellationToken cancellationToken = default);
}

/// <summary>
/// Dsh実行Grain
/// </summary>
[Alias("PCode.Orleans.IDshGrain")]
public interface IDshGrain : IGrainWithStringKey
{
    /// <summary>
    /// Execute a command and stream the response
    /// </summary>
    /// <param name="command">Command to execute</param>
    /// <param name="heroId">Hero ID for circuit breaker tracking (Action Authority, WebSocket streaming)</param>
    /// <param name="executionMessageId">Frontend message id for trace correlation across split execution paths.</param>
    /// <param name="systemMessage">Optional system prompt / proposal context. Omit or pass null to load the selected proposal on the server.</param>
    /// <param name="token">Cancellation token</param>
    /// <returns>Async enumerable of streaming responses</returns>
    [Alias("ExecuteCommandStreamAsync")]
    [ResponseTimeout("02:00:00")]
    IAsyncEnumerable<DshResponse> ExecuteCommandStreamAsync(
        string command,
        string? heroId = null,
        string? executionMessageId = null,
        string? systemMessage = null,
        Dictionary<string, string>? requestSettings = null,
        CancellationToken token = default);

    /// <summary>
    /// Runs DSH in editable mode and streams the response.
    /// </summary>
    /// <param name="command">Edit instruction or requested change content</param>
    /// <param name="heroId">Hero ID for circuit breaker tracking</param>
    /// <param name="executionMessageId">Frontend message id for trace correlation across split execution paths.</param>
    /// <param name="systemMessage">Optional system prompt / proposal context. Omit or pass null to load the selected proposal on the server.</param>
    /// <param name="token">Cancellation token</param>
    /// <returns>Async enumerable of streaming responses</returns>
    [Alias("RunEditAsync")]
    [ResponseTimeout("02:00:00")]
    IAsyncEnumerable<DshResponse> RunEditAsync(
        string command,
        string? heroId = null,
        string? executionMessageId = null,
        string? systemMessage = null,
        Dictionary<string, string>? requestSettings = null,
        CancellationToken token = default);

    /// <summary>
    /// Cancel the current execution
    /// </summary>
    /// <returns>Task</returns>
    [Alias("CancelAsync")]
    [OneWay, AlwaysInterleave]
    Task CancelAsync();
}

/*
 * Decides whether an executor's failed provider call should be retried and reports retry progress.
 * ResolveExecutionSnapshot builds the retry policy from request settings when they carry one,
 * otherwise from defaults. ClassifyTerminalFailure turns a cancellation flag or error diagnostic
 * into a retry decision and reason code through ordered substring checks. CreateRetryStatus
 * combines that reason, the attempt number and the policy into a status whose summary is English
 * or Chinese depending on the policy's language preference.
 */
using System;
using System.Collections.Generic;
using CalsaBex.Models;

namespace CalsaBex.Orleans;

/// <summary>
/// Result of classifying a failure: whether to retry, a reason code such as "rate_limited" that
/// ResolveReasonText understands, and the normalized diagnostic or a fixed text when there is none.
/// </summary>
internal readonly record struct ExecutorRetryFailureDecision(
    bool IsRetryable,
    string Reason,
    string Diagnostic);

internal static class ExecutorRetrySupport
{
    public static ProviderErrorAutoRetryExecutionSnapshot ResolveExecutionSnapshot(
        IReadOnlyDictionary<string, string>? requestSettings,
        AIProviderType executorType)
    {
        // Used as the CLI key when the metadata gives none, and always on the default path.
        var fallbackCliKey = executorType.ToString();
        if (ProviderErrorAutoRetryExecutionSnapshot.TryFromMetadata(requestSettings, out var metadataSnapshot))
        {
            return ProviderErrorAutoRetryExecutionSnapshot.Normalize(
                metadataSnapshot.Enabled,
                metadataSnapshot.CliKey ?? fallbackCliKey,
                metadataSnapshot.MaxRetries,
                metadataSnapshot.Intervals,
                metadataSnapshot.TailDelaySeconds,
                metadataSnapshot.LanguagePreference);
        }

        // Without policy metadata, only Enabled comes from Default; retry count, intervals and
        // tail delay come from DocumentedDefaultPolicy, and the language preference is null.
        var defaultSnapshot = ProviderErrorAutoRetrySnapshot.Default;
        return ProviderErrorAutoRetryExecutionSnapshot.Normalize(
            defaultSnapshot.Enabled,
            fallbackCliKey,
            ProviderErrorAutoRetrySnapshot.DocumentedDefaultPolicy.MaxRetries,
            ProviderErrorAutoRetrySnapshot.DocumentedDefaultPolicy.Intervals,
            ProviderErrorAutoRetrySnapshot.DocumentedDefaultPolicy.TailDelaySeconds,
            null);
    }

    /// <summary>
    /// The cancellation flag wins over any diagnostic. After that the first matching group decides,
    /// and every non-retryable group is tried before the retryable ones, so "unauthorized ...
    /// timeout" is classed as authentication and not retried.
    /// </summary>
    public static ExecutorRetryFailureDecision ClassifyTerminalFailure(
        AIProviderType executorType,
        string? diagnostic,
        bool isCancellation = false)
    {
        if (isCancellation)
        {
            return new ExecutorRetryFailureDecision(false, "cancelled", "cancelled");
        }

        var normalizedDiagnostic = NormalizeDiagnostic(diagnostic);
        if (normalizedDiagnostic.Length == 0)
        {
            return new ExecutorRetryFailureDecision(false, "terminal_failure", "terminal failure");
        }

        // All needles are lowercase, so matching the lowered text is case-insensitive, while the
        // decision keeps the original casing.
        var lowered = normalizedDiagnostic.ToLowerInvariant();

        if (ContainsAny(lowered,
            "authentication failed",
            "no authentication info available",
            "unauthorized",
            "forbidden",
            "invalid api key",
            "login required",
            "auth failed"))
        {
            return new ExecutorRetryFailureDecision(false, "authentication", normalizedDiagnostic);
        }

        if (ContainsAny(lowered,
            "permission_denied",
            "permission denied",
            "auto-approval mismatch",
            "approval mismatch"))
        {
            return new ExecutorRetryFailureDecision(false, "permission", normalizedDiagnostic);
        }

        if (ContainsAny(lowered,
            "unsupported",
            "not supported",
            "invalid request",
            "invalid prompt"))
        {
            return new ExecutorRetryFailureDecision(false, "unsupported", normalizedDiagnostic);
        }

        // Cancellation found only in the text, with the flag unset, is still non-retryable but
        // keeps the diagnostic instead of the fixed "cancelled".
        if (ContainsAny(lowered,
            "cancelled",
            "canceled",
            "operation canceled",
            "operation cancelled"))
        {
            return new ExecutorRetryFailureDecision(false, "cancelled", normalizedDiagnostic);
        }

        // Must come before the generic timeout check, since "startup timed out" also contains
        // "timed out" and would otherwise become network_timeout.
        if (ContainsAny(lowered, "startup_timeout", "startup timed out"))
        {
            return new ExecutorRetryFailureDecision(true, "startup_timeout", normalizedDiagnostic);
        }

        if (ContainsAny(lowered, "503 service unavailable", "service unavailable"))
        {
            return new ExecutorRetryFailureDecision(true, "service_unavailable", normalizedDiagnostic);
        }

        if (ContainsAny(lowered,
            "transport disconnected",
            "stream disconnected",
            "connection reset",
            "broken pipe",
            "econn",
            "enotfound"))
        {
            return new ExecutorRetryFailureDecision(true, "transport_disconnect", normalizedDiagnostic);
        }

        if (ContainsAny(lowered, "timed out", "timeout", "network timeout"))
        {
            return new ExecutorRetryFailureDecision(true, "network_timeout", normalizedDiagnostic);
        }

        if (ContainsAny(lowered, "rate limit", "too many requests"))
        {
            return new ExecutorRetryFailureDecision(true, "rate_limited", normalizedDiagnostic);
        }

        // Provider-specific phrases are checked only after every generic group fails; anything
        // left, for any executor type, is a non-retryable terminal_failure.
        switch (executorType)
        {
            case AIProviderType.CodexCli when lowered.Contains("unexpected status"):
                return new ExecutorRetryFailureDecision(true, "service_unavailable", normalizedDiagnostic);
            case AIProviderType.CodebuddyCli when lowered.Contains("communication error"):
                return new ExecutorRetryFailureDecision(true, "transport_disconnect", normalizedDiagnostic);
            default:
                return new ExecutorRetryFailureDecision(false, "terminal_failure", normalizedDiagnostic);
        }
    }

    /// <summary>
    /// MaxAttempts reports the policy's MaxRetries, and the same arguments feed the summary, so
    /// fields and text agree.
    /// </summary>
    public static ExecutorRetryStatus CreateRetryStatus(
        ProviderErrorAutoRetryExecutionSnapshot snapshot,
        ExecutorRetryState state,
        int attempt,
        string reason,
        string diagnostic,
        int? delayMilliseconds = null)
    {
        return new ExecutorRetryStatus
        {
            State = state,
            Summary = BuildSummary(snapshot, state, attempt, reason, diagnostic, delayMilliseconds),
            Attempt = attempt,
            MaxAttempts = snapshot.MaxRetries,
            DelayMilliseconds = delayMilliseconds,
            Reason = reason,
            Diagnostic = diagnostic
        };
    }

    private static string BuildSummary(
        ProviderErrorAutoRetryExecutionSnapshot snapshot,
        ExecutorRetryState state,
        int attempt,
        string reason,
        string diagnostic,
        int? delayMilliseconds)
    {
        // Only the exact ordinal tag "zh-CN" selects Chinese; "zh-cn" or any other value gives
        // English.
        var isChinese = string.Equals(snapshot.LanguagePreference, "zh-CN", StringComparison.Ordinal);
        var reasonText = ResolveReasonText(reason, isChinese);
        // Delay is shown in whole seconds, at least 1: 1500 ms gives 1, 400 ms gives 0 then 1,
        // 2999 ms gives 2; with no delay it is 0.
        var retrySeconds = delayMilliseconds.HasValue
            ? Math.Max(1, delayMilliseconds.Value / 1000)
            : 0;

        // The discard arm covers Exhausted in English and any other state, which therefore reads
        // as an exhausted budget.
        return state switch
        {
            ExecutorRetryState.Retrying when isChinese =>
                $"正在重试... {attempt}/{snapshot.MaxRetries}（{reasonText}，{retrySeconds}s 后开始下一次尝试）",
            ExecutorRetryState.Retrying =>
                $"Retrying... {attempt}/{snapshot.MaxRetries} ({reasonText}; next attempt in {retrySeconds}s).",
            ExecutorRetryState.Recovered when isChinese =>
                $"重试恢复成功 {attempt}/{snapshot.MaxRetries}（{reasonText}）。",
            ExecutorRetryState.Recovered =>
                $"Recovered after retry {attempt}/{snapshot.MaxRetries} ({reasonText}).",
            ExecutorRetryState.Exhausted when isChinese =>
                $"重试已耗尽 {attempt}/{snapshot.MaxRetries}（{reasonText}）。最后错误：{diagnostic}",
            _ =>
                $"Retry budget exhausted {attempt}/{snapshot.MaxRetries} ({reasonText}). Last error: {diagnostic}"
        };
    }

    private static string ResolveReasonText(string reason, bool isChinese)
    {
        // Unknown codes, including "terminal_failure", fall to the generic terminal-failure
        // wording.
        return reason switch
        {
            "authentication" => isChinese ? "认证失败" : "authentication failure",
            "permission" => isChinese ? "权限不足" : "permission denied",
            "unsupported" => isChinese ? "请求不受支持" : "unsupported request",
            "startup_timeout" => isChinese ? "启动超时" : "startup timeout",
            "service_unavailable" => isChinese ? "服务暂时不可用" : "service unavailable",
            "transport_disconnect" => isChinese ? "连接中断" : "transport disconnected",
            "network_timeout" => isChinese ? "网络超时" : "network timeout",
            "rate_limited" => isChinese ? "速率受限" : "rate limited",
            "cancelled" => isChinese ? "已取消" : "cancelled",
            _ => isChinese ? "终止失败" : "terminal failure"
        };
    }

    private static string NormalizeDiagnostic(string? diagnostic)
    {
        // Null or whitespace becomes empty, which the classifier treats as a plain terminal
        // failure; CRLF pairs become LF before trimming.
        return string.IsNullOrWhiteSpace(diagnostic)
            ? string.Empty
            : diagnostic.Replace("\r\n", "\n", StringComparison.Ordinal).Trim();
    }

    /// <summary>
    /// Ordinal substring search that stops at the first matching needle; with no needles it returns
    /// false.
    /// </summary>
    private static bool ContainsAny(string value, params string[] needles)
    {
        foreach (var needle in needles)
        {
            if (value.Contains(needle, StringComparison.Ordinal))
            {
                return true;
            }
        }

        return false;
    }
}

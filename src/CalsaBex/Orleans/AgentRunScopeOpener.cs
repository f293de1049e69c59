/*
 * Builds the AgentRunContext for an agent run. A missing or unusable session gives a context
 * holding only the working directory. Otherwise an IAgentRunContextBuilder is called through
 * RunInUoWAsync. Any failure other than cancellation is logged by its exception type and replaced
 * by a context that keeps the session id but has no project data.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using CalsaBex.Application.Services;
using CalsaBex.ClaudeHelper.Utils;
using CalsaBex.Models;

namespace CalsaBex.Orleans;

internal static class AgentRunScopeOpener
{
    // A context-build failure must not fail the whole run; cancellation still propagates.
    public static async Task<AgentRunContext> BuildAsync(
        IServiceProvider serviceProvider,
        SessionId? sessionId,
        string workingDirectory,
        ILogger logger,
        CancellationToken cancellationToken)
    {
        // The pattern both unwraps the nullable and rejects values that HasUsableValue refuses, so
        // the builder is never called for them.
        if (sessionId is not { } session || !session.HasUsableValue())
        {
            return new AgentRunContext(
                SessionId: null,
                ProjectId: null,
                ProjectPath: null,
                ProjectName: null,
                WorkingDirectory: NormalizeDirectory(workingDirectory));
        }

        try
        {
            // The builder receives the raw working directory, not the normalized one, so
            // blank-path handling on this path is left to the builder.
            return await serviceProvider.RunInUoWAsync<IAgentRunContextBuilder, AgentRunContext>(
                builder => builder.BuildAsync(session, workingDirectory, cancellationToken));
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            logger.LogWarning(
                "Agent run context could not be built ({ExceptionType}); the run starts without session and project variables.",
                ex.GetType().Name);

            // Keeping session.Value lets the run still know its session even when building the
            // project part failed.
            return new AgentRunContext(
                SessionId: session.Value,
                ProjectId: null,
                ProjectPath: null,
                ProjectName: null,
                WorkingDirectory: NormalizeDirectory(workingDirectory));
        }
    }

    /// <summary>
    /// Maps null, empty or whitespace-only paths to null, so "  " becomes null; any other string is
    /// returned unchanged.
    /// </summary>
    private static string? NormalizeDirectory(string workingDirectory)
    {
        return string.IsNullOrWhiteSpace(workingDirectory) ? null : workingDirectory;
    }
}

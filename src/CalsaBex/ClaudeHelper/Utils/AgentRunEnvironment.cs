/*
 * Turns an AgentRunContext into environment variables for an agent CLI run, one CALRERO_ variable
 * per context field. A null context gives an empty dictionary. A blank field is left out and
 * logged as a warning with its reason, so callers only receive variables that hold text.
 */
using Microsoft.Extensions.Logging;

namespace CalsaBex.ClaudeHelper.Utils;

public static class AgentRunEnvironment
{
    public static IReadOnlyDictionary<string, string> FromContext(
        AgentRunContext? context,
        ILogger? logger = null)
    {
        // Ordinal keys keep the variable names case-sensitive.
        var environment = new Dictionary<string, string>(StringComparer.Ordinal);
        if (context is null)
        {
            return environment;
        }

        Add(environment, logger, "CALRERO_SESSION_ID", context.SessionId, "the run has no TallaTia session ID");
        Add(environment, logger, "CALRERO_PROJECT_ID", context.ProjectId, "the run's project ID is unavailable");
        Add(environment, logger, "CALRERO_PROJECT_NAME", context.ProjectName, "the run's project name is unavailable");
        Add(environment, logger, "CALRERO_PROJECT_PATH", context.ProjectPath, "the run's project path is unavailable");
        Add(environment, logger, "CALRERO_WORKING_DIRECTORY", context.WorkingDirectory,
            "the run's working directory is unavailable");
        return environment;
    }

    private static void Add(
        Dictionary<string, string> environment,
        ILogger? logger,
        string variableName,
        string? value,
        string cause)
    {
        // Null, empty or whitespace values are skipped; with a null logger the skip happens
        // silently.
        if (string.IsNullOrWhiteSpace(value))
        {
            logger?.LogWarning(
                "Agent CLI run started without {VariableName}: {Cause}.",
                variableName,
                cause);
            return;
        }

        // The indexer overwrites rather than throws if the same name is added twice.
        environment[variableName] = value;
    }
}

/*
 * Prepares ProcessStartInfo objects for launching command-line tools. A bare command name is
 * resolved to a full path through a shared resolver that uses the scoped runtime environment. That
 * environment is copied into the process environment, and arguments are placed in ArgumentList. On
 * Windows, .cmd and .bat targets are instead launched through the command processor with a single
 * hand-built command line. SerializeArguments separately renders an argument list as one
 * space-separated, quoted string.
 */
using TallaTia.Libs.Core.Discovery;

namespace CalsaBex.ClaudeHelper.Utils;

public static class CommandUtil
{
    /// <summary>
    /// One resolver instance is shared by every call in the process.
    /// </summary>
    internal static CliExecutableResolver ExecutableResolver { get; } = new();

    public static string GetOptimallyQualifiedTargetFilePath(string fileName)
    {
        return GetOptimallyQualifiedTargetFilePath(
            fileName,
            AgentCliRuntimeEnvironmentScope.CurrentEnvironment);
    }

    public static string GetOptimallyQualifiedTargetFilePath(
        string fileName,
        IReadOnlyDictionary<string, string?>? environment)
    {
        // A rooted path, or any name with an extension, is used as given. So "tool.exe" is never
        // searched for, while "tool" may resolve to a full path such as one ending in tool.cmd.
        if (Path.IsPathRooted(fileName) || !string.IsNullOrWhiteSpace(Path.GetExtension(fileName)))
        {
            return fileName;
        }

        var resolvedPath = ExecutableResolver.ResolveExecutablePath(
            fileName,
            environment ?? AgentCliRuntimeEnvironmentScope.CurrentEnvironment);
        // When the resolver finds nothing, the bare name is returned unchanged rather than an
        // empty path.
        return string.IsNullOrWhiteSpace(resolvedPath) ? fileName : resolvedPath;
    }

    public static void ApplyRuntimeEnvironment(
        System.Diagnostics.ProcessStartInfo startInfo,
        IReadOnlyDictionary<string, string?>? environment = null)
    {
        ArgumentNullException.ThrowIfNull(startInfo);

        // An explicit environment wins, otherwise the ambient scope is used. When both are null,
        // the inherited process environment is kept apart from the sanitizing below.
        var resolvedEnvironment = environment ?? AgentCliRuntimeEnvironmentScope.CurrentEnvironment;
        if (resolvedEnvironment is null)
        {
            SanitizeJpackageLauncher(startInfo);
            return;
        }

        foreach (var (key, value) in resolvedEnvironment)
        {
            // A null value means the variable must be absent, so it is removed from the inherited
            // set rather than set to empty.
            if (value is not null)
            {
                startInfo.Environment[key] = value;
            }
            else
            {
                startInfo.Environment.Remove(key);
            }
        }

        // Runs after the copy, so an environment that supplies _JPACKAGE_LAUNCHER still cannot
        // pass it to the child.
        SanitizeJpackageLauncher(startInfo);
    }

    public static void SanitizeJpackageLauncher(System.Diagnostics.ProcessStartInfo startInfo)
    {
        ArgumentNullException.ThrowIfNull(startInfo);

        startInfo.Environment.Remove("_JPACKAGE_LAUNCHER");
    }

    public static void ApplyArgumentList(
        System.Diagnostics.ProcessStartInfo startInfo,
        IEnumerable<string> arguments)
    {
        ArgumentNullException.ThrowIfNull(startInfo);
        // Clearing first makes the call replace earlier arguments instead of appending to them, so
        // a null sequence leaves the list empty.
        startInfo.ArgumentList.Clear();

        if (arguments is null)
        {
            return;
        }

        foreach (var argument in arguments)
        {
            startInfo.ArgumentList.Add(argument);
        }
    }

    public static void ConfigureExecutableInvocation(
        System.Diagnostics.ProcessStartInfo startInfo,
        string executablePath,
        IEnumerable<string> arguments,
        IReadOnlyDictionary<string, string?>? environment = null)
    {
        ArgumentNullException.ThrowIfNull(startInfo);
        ArgumentException.ThrowIfNullOrWhiteSpace(executablePath);

        var resolvedEnvironment = environment ?? AgentCliRuntimeEnvironmentScope.CurrentEnvironment;
        var invocationPath = GetOptimallyQualifiedTargetFilePath(executablePath, resolvedEnvironment);
        // Materialized once so the batch checks and the list copy see the same items; null becomes
        // an empty array.
        var invocationArguments = arguments?.ToArray() ?? [];
        var extension = Path.GetExtension(invocationPath);

        // The extension is taken from the resolved path, so a bare name that resolves to a .cmd or
        // .bat file also takes the batch route. The comparison ignores case, so RUN.BAT matches
        // too.
        if (OperatingSystem.IsWindows() &&
            (extension.Equals(".cmd", StringComparison.OrdinalIgnoreCase) ||
             extension.Equals(".bat", StringComparison.OrdinalIgnoreCase)))
        {
            ConfigureBatchFileInvocation(startInfo, invocationPath, invocationArguments, resolvedEnvironment);
            return;
        }

        startInfo.FileName = invocationPath;
        ApplyArgumentList(startInfo, invocationArguments);
    }

    /// <summary>
    /// Escaped arguments are joined by single spaces; both a null and an empty sequence give an
    /// empty string.
    /// </summary>
    public static string SerializeArguments(IEnumerable<string>? arguments)
    {
        if (arguments is null)
        {
            return string.Empty;
        }

        var builder = new System.Text.StringBuilder();
        foreach (var argument in arguments)
        {
            if (builder.Length > 0)
            {
                builder.Append(' ');
            }

            builder.Append(EscapeArgument(argument));
        }

        return builder.ToString();
    }

    private static string? TryGetEnvironmentValue(
        IReadOnlyDictionary<string, string?>? environment,
        string key)
    {
        if (environment is not null)
        {
            // An exact-key hit returns its value even when that value is null, without falling
            // back to the process environment.
            if (environment.TryGetValue(key, out var value))
            {
                return value;
            }

            // Windows environment names ignore case, so a case-insensitive scan follows there; the
            // first matching entry in enumeration order wins.
            if (OperatingSystem.IsWindows())
            {
                foreach (var item in environment)
                {
                    if (item.Key.Equals(key, StringComparison.OrdinalIgnoreCase))
                    {
                        return item.Value;
                    }
                }
            }
        }

        // Reached when no environment is given or no key matched.
        return Environment.GetEnvironmentVariable(key);
    }

    private static void ConfigureBatchFileInvocation(
        System.Diagnostics.ProcessStartInfo startInfo,
        string batchFilePath,
        IReadOnlyCollection<string> arguments,
        IReadOnlyDictionary<string, string?>? environment)
    {
        // .NET quotes each ArgumentList item for a normal executable, but the
        // Windows .cmd host must first parse the complete command line. Build it
        // as one explicit ComSpec argument so nested quote groups survive ProcessStartInfo.
        if (batchFilePath.Contains('"') ||
            batchFilePath.Contains('%') ||
            batchFilePath.Contains('!') ||
            arguments.Any(argument => argument.Contains('"') || argument.Contains('%') || argument.Contains('!') || argument.Contains('\r') || argument.Contains('\n')))
        {
            // Any of these characters in the path or an argument, or CR or LF in an argument,
            // rejects the whole call before startInfo is changed.
            throw new ArgumentException(
                "Batch-file paths and arguments cannot contain command-processor expansion characters.");
        }

        // ComSpec is looked up in the given environment first, then the process environment. If it
        // is blank, cmd.exe is resolved like any bare command.
        var comSpec = TryGetEnvironmentValue(environment, "ComSpec");
        startInfo.FileName = !string.IsNullOrWhiteSpace(comSpec)
            ? comSpec
            : GetOptimallyQualifiedTargetFilePath("cmd.exe", environment);

        startInfo.ArgumentList.Clear();
        // /d skips AutoRun commands. /s makes cmd strip only the outermost quote pair after /c,
        // which keeps the quoted path and arguments intact.
        startInfo.ArgumentList.Add("/d");
        // Turn off delayed environment expansion so literal '!' characters
        // inside quoted paths and arguments stay untouched.
        startInfo.ArgumentList.Add("/v:off");
        startInfo.ArgumentList.Add("/s");
        startInfo.ArgumentList.Add("/c");

        // For path C:\bin\run.cmd and the arguments a b and c, this yields "C:\bin\run.cmd" "a b"
        // "c". With no arguments, the trailing space left after the path is trimmed below.
        var commandLine = $"\"{batchFilePath}\" " +
            string.Join(" ", arguments.Select(argument => $"\"{argument}\""));
        // Arguments ends as /d /v:off /s /c followed by the whole command line wrapped in one more
        // quote pair. The list is then cleared because ProcessStartInfo refuses to start when both
        // Arguments and ArgumentList are set.
        startInfo.Arguments = string.Join(" ", startInfo.ArgumentList) + $" \"{commandLine.TrimEnd()}\"";
        startInfo.ArgumentList.Clear();
    }

    private static string EscapeArgument(string? argument)
    {
        // Null or empty becomes a pair of quotes so the argument still takes its position.
        if (string.IsNullOrEmpty(argument))
        {
            return "\"\"";
        }

        // Only whitespace or a quote forces quoting, so a plain C:\dir\file stays as it is with
        // single backslashes.
        var needsQuotes = argument.Any(character =>
            char.IsWhiteSpace(character) || character == '"');
        if (!needsQuotes)
        {
            return argument;
        }

        // Inside quotes every backslash is doubled and each quote is escaped. So a "b" becomes "a
        // \"b\"", and C:\x y becomes "C:\\x y".
        return $"\"{argument.Replace("\\", "\\\\", StringComparison.Ordinal).Replace("\"", "\\\"", StringComparison.Ordinal)}\"";
    }
}

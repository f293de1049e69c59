/*
 * Builds the environment for starting agent CLIs from this process's variables, and on Unix widens
 * PATH with the one a login shell reports. ResolveAsync copies the process variables, then awaits
 * a Lazy task that runs the shell once per resolver instance and cuts its PATH out of the marked
 * output. MergePath joins the two. Any failure to read the shell PATH yields null and leaves the
 * process PATH unchanged.
 */
using System.Collections;
using System.Diagnostics;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace TallaTia.Libs.Core.Environment;

/// <summary>
/// The process environment, with the PATH of the user's login shell merged in on Unix: a service started by a
/// desktop launcher or an init system sees a shorter PATH than the user's terminal, so CLIs installed by a package
/// manager (npm, bun, brew, ...) would not be found. The login-shell PATH is read once and reused.
/// </summary>
public sealed class RuntimeEnvironmentResolver : IRuntimeEnvironmentResolver
{
    private static readonly TimeSpan ShellTimeout = TimeSpan.FromSeconds(5);
    private const string PathMarker = "__TALLATIA_PATH__";

    private readonly ILogger<RuntimeEnvironmentResolver> _logger;
    private readonly Lazy<Task<string?>> _loginShellPath;

    public RuntimeEnvironmentResolver(ILogger<RuntimeEnvironmentResolver>? logger = null)
    {
        _logger = logger ?? NullLogger<RuntimeEnvironmentResolver>.Instance;
        // ExecutionAndPublication makes concurrent first callers share one shell run; the
        // resulting task, null result included, is reused by every later call on this instance.
        _loginShellPath = new Lazy<Task<string?>>(ReadLoginShellPathAsync, LazyThreadSafetyMode.ExecutionAndPublication);
    }

    public async Task<IReadOnlyDictionary<string, string>> ResolveAsync(CancellationToken cancellationToken = default)
    {
        var comparer = OperatingSystem.IsWindows() ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal;
        var environment = new Dictionary<string, string>(comparer);
        foreach (DictionaryEntry entry in System.Environment.GetEnvironmentVariables())
        {
            if (entry.Key is string key && entry.Value is string value)
            {
                environment[key] = value;
            }
        }

        if (OperatingSystem.IsWindows())
        {
            return environment;
        }

        // WaitAsync lets this caller's token cancel only its own wait; the shell read keeps going
        // and stays cached for other callers.
        var shellPath = await _loginShellPath.Value.WaitAsync(cancellationToken).ConfigureAwait(false);
        if (!string.IsNullOrWhiteSpace(shellPath))
        {
            // A missing process PATH leaves processPath null, so the result is the shell PATH
            // alone.
            environment.TryGetValue("PATH", out var processPath);
            environment["PATH"] = MergePath(processPath, shellPath);
        }

        return environment;
    }

    /// <summary>Process entries keep their order and come first; login-shell entries not yet present follow.</summary>
    internal static string MergePath(string? first, string second)
    {
        // On Unix, first "/usr/bin:/bin" and second "/opt/homebrew/bin:/usr/bin" give
        // "/usr/bin:/bin:/opt/homebrew/bin"; entries are trimmed, empty ones are dropped, and
        // duplicates are compared ordinally.
        var entries = new List<string>();
        foreach (var entry in (first ?? string.Empty).Split(Path.PathSeparator).Concat(second.Split(Path.PathSeparator)))
        {
            var trimmed = entry.Trim();
            if (trimmed.Length > 0 && !entries.Contains(trimmed, StringComparer.Ordinal))
            {
                entries.Add(trimmed);
            }
        }

        return string.Join(Path.PathSeparator, entries);
    }

    private async Task<string?> ReadLoginShellPathAsync()
    {
        // An unset or missing SHELL falls back to bash, or to sh when bash is absent.
        var shell = System.Environment.GetEnvironmentVariable("SHELL");
        if (string.IsNullOrWhiteSpace(shell) || !File.Exists(shell))
        {
            shell = File.Exists("/bin/bash") ? "/bin/bash" : "/bin/sh";
        }

        var startInfo = new ProcessStartInfo(shell)
        {
            UseShellExecute = false,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            CreateNoWindow = true,
        };
        // The marker separates the PATH from anything the profile scripts print.
        startInfo.ArgumentList.Add("-l");
        startInfo.ArgumentList.Add("-c");
        // -l sources the login profiles and -c runs the printf; %s prints PATH verbatim rather
        // than as a format string.
        startInfo.ArgumentList.Add($"printf '{PathMarker}%s{PathMarker}' \"$PATH\"");

        try
        {
            using var process = System.Diagnostics.Process.Start(startInfo);
            if (process is null)
            {
                return null;
            }

            // Closing stdin gives any profile that reads input an end of file instead of a wait.
            process.StandardInput.Close();
            // Both streams are drained before waiting, so a full pipe cannot keep the shell from
            // exiting.
            var output = process.StandardOutput.ReadToEndAsync();
            _ = process.StandardError.ReadToEndAsync();
            using var timeout = new CancellationTokenSource(ShellTimeout);
            try
            {
                await process.WaitForExitAsync(timeout.Token).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                // A shell that passes the five-second limit is killed with its children, and no
                // PATH is used.
                process.Kill(entireProcessTree: true);
                _logger.LogWarning("The login shell {Shell} did not report its PATH within {Timeout}.", shell, ShellTimeout);
                return null;
            }

            var text = await output.ConfigureAwait(false);
            var start = text.IndexOf(PathMarker, StringComparison.Ordinal);
            var end = start < 0 ? -1 : text.IndexOf(PathMarker, start + PathMarker.Length, StringComparison.Ordinal);
            // "welcome\n__TALLATIA_PATH__/usr/bin:/bin__TALLATIA_PATH__" yields "/usr/bin:/bin"; a
            // missing first or second marker yields null.
            return end < 0 ? null : text[(start + PathMarker.Length)..end];
        }
        catch (Exception exception) when (exception is System.ComponentModel.Win32Exception or IOException or InvalidOperationException)
        {
            // The listed start and I/O exceptions are logged as a warning, and null keeps the
            // process PATH.
            _logger.LogWarning(exception, "The login shell {Shell} could not be started to read its PATH.", shell);
            return null;
        }
    }
}

using TallaTia.Libs.Core.Discovery;
using TallaTia.Libs.Core.Process;

namespace CalsaBex.Application.Services;

/// <summary>
/// Reads Magpie's local state: the output of <c>magpie ls --json</c> and the files under
/// <c>~/.magpie</c>.
/// </summary>
public sealed class MagpieLocalState : IMagpieLocalState
{
    private const string MagpieExecutable = "magpie";
    private static readonly TimeSpan LsTimeout = TimeSpan.FromSeconds(15);

    private readonly CliExecutableResolver _executableResolver;
    private readonly CliProcessManager _processManager;

    public MagpieLocalState(CliExecutableResolver executableResolver, CliProcessManager processManager)
    {
        _executableResolver = executableResolver;
        _processManager = processManager;
    }

    /// <summary>
    /// Fails when magpie is not on PATH, does not answer in time or exits with an error.
    /// </summary>
    public async Task<string> RunMagpieLsAsync(CancellationToken cancellationToken = default)
    {
        var executablePath = _executableResolver.ResolveExecutablePath(MagpieExecutable)
            ?? throw new InvalidOperationException("The magpie CLI was not found on PATH.");
        var result = await _processManager.RunAsync(executablePath, ["ls", "--json"], null, LsTimeout, cancellationToken);
        if (!result.Succeeded)
        {
            var reason = result.LaunchError
                ?? (result.TimedOut ? "timed out" : $"exit code {result.ExitCode}: {result.StandardError.Trim()}");
            throw new InvalidOperationException($"'magpie ls --json' failed ({reason}).");
        }

        return result.StandardOutput;
    }

    public string? ReadHomeFile(string relativePath)
    {
        var root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".magpie");
        var path = Path.GetFullPath(Path.Combine(root, relativePath));
        // A relative path may not climb out of ~/.magpie.
        if (!path.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.Ordinal))
        {
            return null;
        }

        try
        {
            return File.Exists(path) ? File.ReadAllText(path) : null;
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            return null;
        }
    }
}

namespace CalsaBex.Web.Services;

/// <summary>
/// Outcome of one GitHub CLI (gh) run: its exit code and captured output, or that the executable
/// could not be started at all.
/// </summary>
public sealed record GitHubCliCommandResult(int ExitCode, string StdOut, string StdErr, bool IsExecutableMissing)
{
    public static GitHubCliCommandResult ExecutableMissing() => new(-1, string.Empty, string.Empty, true);

    public bool Succeeded => !IsExecutableMissing && ExitCode == 0;

    /// <summary>
    /// gh writes its status report to stderr, so callers that parse it read both streams together.
    /// </summary>
    public string CombinedOutput => string.Join(
        Environment.NewLine,
        new[] { StdOut, StdErr }.Where(text => !string.IsNullOrWhiteSpace(text)));
}

/*
 * Records a failed git operation with its code, its message, an optional exit code and the
 * captured output.
 */
namespace TallaTia.Libs.Git;

public sealed record GitFailure(
    GitFailureCode Code,
    string Message,
    int? ExitCode = null,
    string? StandardOutput = null,
    string? StandardError = null)
{
    public string? Details
    {
        get
        {
            // Stderr comes before stdout; null or blank streams are dropped, and if none remain,
            // Details is null.
            var parts = new[] { StandardError?.Trim(), StandardOutput?.Trim() }
                .Where(static part => !string.IsNullOrWhiteSpace(part));
            var details = string.Join(Environment.NewLine, parts);
            return string.IsNullOrWhiteSpace(details) ? null : details;
        }
    }
}

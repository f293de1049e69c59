namespace CalsaBex.Application.MonoSpecs;

/// <summary>
/// Exception thrown when the workspace JSON file cannot be parsed due to invalid JSON syntax.
/// </summary>
public class InvalidWorkspaceJsonException : Exception
{
    /// <summary>
    /// Gets the path to the workspace file that failed to parse.
    /// </summary>
    public string WorkspacePath { get; }

    /// <summary>
    /// Gets the JSON parsing error message.
    /// </summary>
    public string? ParseError { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="InvalidWorkspaceJsonException"/> class.
    /// </summary>
    /// <param name="workspacePath">The path to the workspace file that failed to parse.</param>
    /// <param name="parseError">The JSON parsing error message.</param>
    public InvalidWorkspaceJsonException(string workspacePath, string? parseError = null)
        : base($"Invalid JSON in workspace file: {workspacePath}{(string.IsNullOrEmpty(parseError) ? "" : $". Error: {parseError}")}")
    {
        // The message above is built before these are set, so both properties and the message
        // carry the same unchanged values; a null or empty parseError leaves the ". Error:" suffix
        // out of the message.
        WorkspacePath = workspacePath;
        ParseError = parseError;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="InvalidWorkspaceJsonException"/> class
    /// with a reference to the inner exception that is the cause of this exception.
    /// </summary>
    /// <param name="workspacePath">The path to the workspace file that failed to parse.</param>
    /// <param name="parseError">The JSON parsing error message.</param>
    /// <param name="innerException">The exception that is the cause of the current exception.</param>
    public InvalidWorkspaceJsonException(string workspacePath, string? parseError, Exception innerException)
        : base($"Invalid JSON in workspace file: {workspacePath}{(string.IsNullOrEmpty(parseError) ? "" : $". Error: {parseError}")}", innerException)
    {
        // Same message rule as the other constructor; the inner exception keeps the original
        // parser failure and its position details for callers that unwrap it.
        WorkspacePath = workspacePath;
        ParseError = parseError;
    }
}

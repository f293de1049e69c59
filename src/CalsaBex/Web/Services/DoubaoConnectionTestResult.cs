namespace CalsaBex.Web.Services;

/// <summary>
/// Outcome of a Doubao speech connection test: whether the connection opened, and a message that
/// says so or carries the failure.
/// </summary>
public sealed class DoubaoConnectionTestResult
{
    public bool Success { get; init; }

    public string Message { get; init; } = string.Empty;
}

namespace CalsaBex.ClaudeHelper.Services;

/// <summary>
/// The project's MonoSpecs configuration could not be read or parsed.
/// </summary>
public sealed class MonoSpecsConfigInvalidException : Exception
{
    public MonoSpecsConfigInvalidException(string message, Exception? innerException = null)
        : base(message, innerException)
    {
    }
}

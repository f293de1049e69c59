namespace CalsaBex.ClaudeHelper.Services;

/// <summary>
/// The project has no MonoSpecs configuration file.
/// </summary>
public sealed class MonoSpecsConfigNotFoundException : Exception
{
    public MonoSpecsConfigNotFoundException(string message, Exception? innerException = null)
        : base(message, innerException)
    {
    }
}

namespace CalsaBex.ClaudeHelper.AI.Providers;

/// <summary>
/// Validates configuration options for ACPSessionManager.
/// </summary>
internal static class ConfigurationValidator
{
    /// <summary>
    /// Validates the provided configuration options.
    /// </summary>
    /// <param name="options">The configuration options to validate</param>
    /// <exception cref="ArgumentNullException">Thrown when options is null</exception>
    /// <exception cref="ArgumentOutOfRangeException">Thrown when configuration values are invalid</exception>
    public static void Validate(ACPSessionManagerOptions options)
    {
        if (options == null)
        {
            throw new ArgumentNullException(nameof(options));
        }

        // Zero is allowed and means there is no session limit. Only negative values are rejected.
        if (options.MaxSessions < 0)
        {
            // The parameter name reported is MaxSessions, not options.
            throw new ArgumentOutOfRangeException(
                nameof(options.MaxSessions),
                options.MaxSessions,
                "MaxSessions must be non-negative (0 for unlimited).");
        }
    }
}

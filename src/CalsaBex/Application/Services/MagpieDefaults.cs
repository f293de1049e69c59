namespace CalsaBex.Application.Services;

public static class MagpieDefaults
{
    /// <summary>
    /// Covers IPv4, hostname and IPv6 forms of the local machine.
    /// </summary>
    public static readonly IReadOnlyList<string> LoopbackHosts =
    [
        "127.0.0.1",
        "localhost",
        "::1",
    ];

    public const string DefaultBaseUrl = "http://127.0.0.1:3425";

    public const int RequestTimeoutSeconds = 10;
}

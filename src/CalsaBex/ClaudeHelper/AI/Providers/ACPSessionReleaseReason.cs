namespace CalsaBex.ClaudeHelper.AI.Providers;

/// <summary>
/// Reasons for releasing an ACP session.
/// </summary>
internal enum ACPSessionReleaseReason
{
    /// <summary>
    /// Session is being disposed via IAsyncDisposable.
    /// </summary>
    SessionDispose,

    /// <summary>
    /// Session is being explicitly terminated.
    /// </summary>
    Terminate,

    /// <summary>
    /// Session terminated due to task timeout.
    /// </summary>
    Timeout,

    /// <summary>
    /// Manager is being disposed.
    /// </summary>
    ManagerDispose
}

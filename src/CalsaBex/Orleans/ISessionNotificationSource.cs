namespace CalsaBex.Orleans;

/// <summary>
/// A source of session notifications of one kind, providing their JSON payload.
/// </summary>
internal interface ISessionNotificationSource
{
    /// <summary>
    /// Identifies the notification kind this source supplies.
    /// </summary>
    string Kind { get; }

    Task<string> ReadPayloadJsonAsync(CancellationToken cancellationToken);
}

namespace CalsaBex.DomainServices;

/// <summary>
/// Startup request for a code-server instance.
/// </summary>
/// <param name="InstanceId">Instance identifier.</param>
/// <param name="Host">Bind host for code-server.</param>
/// <param name="AuthMode">Configured authentication mode.</param>
/// <param name="Secret">Password or token to launch with.</param>
public sealed record CodeServerStartRequest(
    string InstanceId,
    string Host,
    string AuthMode,
    string Secret);

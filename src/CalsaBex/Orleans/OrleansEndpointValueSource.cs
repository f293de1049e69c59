using Orleans.Hosting;

namespace CalsaBex.Orleans;

/// <summary>
/// The origin of an Orleans endpoint value. This exists because cluster identity
/// may be deterministically derived from a site/hostname, while runtime sockets
/// are set only when the Host configures them or when bind probing succeeds.
/// </summary>
public enum OrleansEndpointValueSource
{
    /// <summary>
    /// Default is the first member, so an unset field of this type reads as Default.
    /// </summary>
    Default,
    Configured,
    Probed,
    Derived
}

using Volo.Abp.DependencyInjection;

namespace CalsaBex.Application.Services;

/// <summary>Immutable connection parameters for Magpie's local HTTP API.</summary>
public sealed record MagpieConnection(string Address, string ApiKey)
{
    /// <summary>
    /// Overrides the record's generated ToString so logging the connection never prints the address
    /// or the API key.
    /// </summary>
    public override string ToString() =>
        "MagpieConnection { Address = <redacted>, ApiKey = <redacted> }";
}

/*
 * Hub connection details whose ToString hides both values, and a pairing of usage and quota read
 * results.
 */
namespace CalsaBex.Application.Services;

public sealed record HostHubConnection(string Address, string Secret)
{
    public override string ToString() => "HostHubConnection { Address = <redacted>, Secret = <redacted> }";
}

public sealed record TokenMonitorHostHubStatsResult(TokenMonitorUsageReadResult Usage, TokenMonitorQuotaReadResult Quota);

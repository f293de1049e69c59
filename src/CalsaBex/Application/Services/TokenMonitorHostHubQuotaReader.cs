using System.Net;
using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Application.Services;

/// <summary>
/// The host hub's authentication rules shared by its readers: the header that carries the
/// management secret and the status codes that mean the secret was refused.
/// </summary>
public static class TokenMonitorHostHubQuotaReader
{
    public const string ManagementKeyHeader = "X-Management-Key";

    public static TokenMonitorFailureReason? MapAuthStatus(HttpStatusCode statusCode) =>
        statusCode is HttpStatusCode.Unauthorized or HttpStatusCode.Forbidden
            ? TokenMonitorFailureReason.unauthorized
            : null;
}

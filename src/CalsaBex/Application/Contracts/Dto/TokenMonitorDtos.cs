/*
 * Token monitor enums, each written as its exact member name by the generic string enum converter,
 * so the lowercase and camelCase names are the JSON values.
 */
using System.Text.Json.Serialization;

namespace CalsaBex.Application.Contracts.Dto;

[JsonConverter(typeof(JsonStringEnumConverter<TokenMonitorUsageSource>))]
public enum TokenMonitorUsageSource
{
    file,
    hostHub,
    magpie,
    tokscale,
    None
}

[JsonConverter(typeof(JsonStringEnumConverter<TokenMonitorQuotaSource>))]
public enum TokenMonitorQuotaSource
{
    /// <summary>
    /// Numbering starts at 1, so magpie is 2 and the default value 0 has no named member.
    /// </summary>
    hostHub = 1,
    magpie
}

[JsonConverter(typeof(JsonStringEnumConverter<TokenMonitorUsageStatus>))]
public enum TokenMonitorUsageStatus
{
    disabled,
    ok,
    notInstalled,
    readFailed,
    staleDate,
    unconfigured
}

[JsonConverter(typeof(JsonStringEnumConverter<TokenMonitorFailureReason>))]
public enum TokenMonitorFailureReason
{
    unauthorized,
    unreachable,
    invalidResponse,
    timedOut,
    processFailed
}

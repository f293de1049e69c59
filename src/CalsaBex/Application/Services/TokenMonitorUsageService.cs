/*
 * Enums for token monitor settings and alerts: the quota progress mode, the quota and usage source
 * selections, and the alert kinds. Member names are lowercase or camelCase.
 */
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using CalsaBex.Application.Contracts.Dto;
using YamlDotNet.Serialization;
using YamlDotNet.Serialization.NamingConventions;

namespace CalsaBex.Application.Services;

public enum TokenMonitorQuotaProgressMode
{
    remaining,
    used
}

/// <summary>
/// auto is the first member, value 0, so it is the default of an unset field.
/// </summary>
public enum TokenMonitorQuotaSelection
{
    auto,
    magpie,
    hostHub
}

/// <summary>
/// As in the quota selection, auto is value 0 and therefore the default.
/// </summary>
public enum TokenMonitorUsageSelection
{
    auto,
    tokscale,
    magpie,
    hostHub
}

public enum TokenUsageAlertKind
{
    warning,
    exhausted,
    reset
}

/*
 * System.Text.Json shapes for two frontend configuration sections, salary tracking and OmniRoute.
 * Each class collects JSON properties it does not declare into `ExtraProperties`, so unknown
 * settings are kept and written back on re-serialization rather than dropped.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace CalsaBex.Application.Contracts.Dto;

public sealed class FrontendConfigSalaryTrackerDto
{
    /// <summary>
    /// When a property is missing from the incoming JSON, these initializer values remain in place.
    /// </summary>
    public bool Enabled { get; init; } = true;
    public decimal DailySalary { get; init; } = 1000m;
    public decimal WorkHours { get; init; } = 8m;
    public string UnitEmoji { get; init; } = "💰";

    [JsonExtensionData]
    public IDictionary<string, JsonElement>? ExtraProperties { get; init; }
}

public sealed class FrontendConfigOmniRouteDto
{
    public const string DefaultApiEndpoint = "http://localhost:20128/";

    public bool Enabled { get; init; }
    public bool HasApiKey { get; init; }
    public string ApiEndpoint { get; init; } = DefaultApiEndpoint;
    /// <summary>
    /// A dictionary built by this initializer matches agent CLI ids case-insensitively.
    /// </summary>
    public Dictionary<string, bool> UseModelCatalogByAgentCliId { get; init; } =
        new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Left out of the output when null, so serializing a config without a key writes no `ApiKey`
    /// property.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? ApiKey { get; init; }

    /// <summary>
    /// Written only when true, so false never appears in serialized output.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
    public bool ClearApiKey { get; init; }

    [JsonExtensionData]
    public IDictionary<string, JsonElement>? ExtraProperties { get; init; }
}

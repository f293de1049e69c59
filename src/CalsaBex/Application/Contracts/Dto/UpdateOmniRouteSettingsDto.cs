/*
 * Carries a settings update request: on/off flags, an optional endpoint and port, and a
 * per-primary-profession model catalog switch whose keys compare case-insensitively.
 */
using System;
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

public class UpdateOmniRouteSettingsDto
{
    public bool Enabled { get; set; }

    public bool EnabledManagedStartup { get; set; }

    public string? ApiEndpoint { get; set; }

    public int? ManagedPort { get; set; }

    public Dictionary<string, bool> UseModelCatalogByPrimaryProfessionId { get; set; } = new(StringComparer.OrdinalIgnoreCase);
}

/*
 * Holds voice hotword settings as init-only values that System.Text.Json fills and writes.
 */
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace CalsaBex.Application.Contracts.Dto;

public sealed class FrontendConfigVoiceHotwordDto
{
    public bool CombineMode { get; init; }

    public string ContextText { get; init; } = string.Empty;

    public string BoostingTableId { get; init; } = string.Empty;

    /// <summary>
    /// Collects JSON properties with no matching member, so they are kept and written back on
    /// serialization.
    /// </summary>
    [JsonExtensionData]
    public IDictionary<string, JsonElement>? ExtraProperties { get; init; }
}

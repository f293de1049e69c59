/*
 * Models frontend preference sections for System.Text.Json. Each sealed class has init-only known
 * properties with defaults and a JsonExtensionData dictionary that gathers JSON members no
 * property matches and writes them out again on serialization, so unknown settings are not lost in
 * a round trip.
 */
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace CalsaBex.Application.Contracts.Dto;

public sealed class FrontendConfigGitProfileDto
{
    public string Id { get; init; } = string.Empty;
    public string Name { get; init; } = string.Empty;
    public string Email { get; init; } = string.Empty;

    /// <summary>
    /// Stays null when the JSON had no unmatched members; System.Text.Json fills it only when it
    /// finds one.
    /// </summary>
    [JsonExtensionData]
    public IDictionary<string, JsonElement>? ExtraProperties { get; init; }
}

public sealed class FrontendConfigGitCoAuthoredByDto
{
    /// <summary>
    /// Mode reads as "default" when the JSON omits it, because the initializer runs before
    /// deserialized values are applied.
    /// </summary>
    public string Mode { get; init; } = "default";
    public string Name { get; init; } = string.Empty;
    public string Email { get; init; } = string.Empty;

    [JsonExtensionData]
    public IDictionary<string, JsonElement>? ExtraProperties { get; init; }
}

public sealed class FrontendConfigSessionPresetsDto
{
    public List<FrontendConfigSessionPresetItemDto> Presets { get; init; } = [];
    public long LastModified { get; init; }
    /// <summary>
    /// Built with the default comparer, so backend preset names are looked up case-sensitively.
    /// </summary>
    public Dictionary<string, bool> BackendPresetVisibility { get; init; } = [];

    [JsonExtensionData]
    public IDictionary<string, JsonElement>? ExtraProperties { get; init; }
}

public sealed class FrontendConfigSessionPresetItemDto
{
    public string Id { get; init; } = string.Empty;
    public string Title { get; init; } = string.Empty;
    public string Message { get; init; } = string.Empty;
    public string Mode { get; init; } = "Chat";
    /// <summary>
    /// Unlike Mode, MessageMode has no default, so an absent value stays null.
    /// </summary>
    public string? MessageMode { get; init; }
    public int Order { get; init; }
    public long CreatedAt { get; init; }
    public long UpdatedAt { get; init; }

    [JsonExtensionData]
    public IDictionary<string, JsonElement>? ExtraProperties { get; init; }
}

public sealed class FrontendConfigAILanguageDto
{
    public string Preference { get; init; } = "follow";
    /// <summary>
    /// Used when the JSON lacks this member; a present value replaces it.
    /// </summary>
    public string LastKnownInterfaceLanguage { get; init; } = "zh-CN";

    [JsonExtensionData]
    public IDictionary<string, JsonElement>? ExtraProperties { get; init; }
}

public sealed class FrontendConfigClaudeCodeSettingsDto
{
    public bool IsolatedWorkdirEnabled { get; init; }

    [JsonExtensionData]
    public IDictionary<string, JsonElement>? ExtraProperties { get; init; }
}

public sealed class FrontendConfigProposalPlanningDirectionDefaultsDto
{
    /// <summary>
    /// Each list stays null when its member is missing, which is distinguishable from an empty
    /// array sent as [].
    /// </summary>
    public List<string>? Claude { get; init; }
    public List<string>? Codex { get; init; }
    public List<string>? Copilot { get; init; }

    [JsonExtensionData]
    public IDictionary<string, JsonElement>? ExtraProperties { get; init; }
}

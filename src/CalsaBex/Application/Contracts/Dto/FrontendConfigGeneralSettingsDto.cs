/*
 * Defines the JSON shape of the frontend configuration's general and notification settings as
 * System.Text.Json DTOs, along with converters that read selected fields leniently. Each DTO takes
 * its defaults from property initializers, so a property missing from the JSON keeps that default
 * after deserialization. Most DTOs also carry a [JsonExtensionData] dictionary that keeps unknown
 * members so they survive a round trip. FrontendConfigGeneralSettingsDto nests most of the general
 * DTOs, and the notification DTOs form a separate tree under FrontendConfigNotificationsDto. On an
 * unexpected token the integer converters fall back to a default chosen by each subclass, the
 * optional boolean converter to null, and the strict boolean converter to false.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace CalsaBex.Application.Contracts.Dto;

/// <summary>
/// Root object of the general settings. Nested objects with an initializer are never null after
/// construction, while AICommitComposeConsent, PostStateActions, YesterdayBattleReport and
/// UnattendedHours have none and stay null when the JSON omits them.
/// </summary>
public sealed class FrontendConfigGeneralSettingsDto
{
    /// <summary>
    /// No initializer, so this is null, not empty, when absent.
    /// </summary>
    public string SelectedBackgroundImageId { get; init; }
    public FrontendConfigAICommitComposeConsentDto AICommitComposeConsent { get; init; }
    public bool ChatMessageDebugInfoEnabled { get; init; } = false;
    public bool ShowHistoricalToolCalls { get; init; } = false;
    public FrontendConfigSpeechRecognitionDto SpeechRecognition { get; init; } = new FrontendConfigSpeechRecognitionDto();
    public FrontendConfigKanbanRightPanelDto KanbanRightPanel { get; init; } = new FrontendConfigKanbanRightPanelDto();
    public FrontendConfigBrandingDto Branding { get; init; } = new FrontendConfigBrandingDto();
    public FrontendConfigProviderErrorAutoRetryDto ProviderErrorAutoRetry { get; init; } = new FrontendConfigProviderErrorAutoRetryDto();
    /// <summary>
    /// Unlike most members this has a public setter, so it can be replaced after the object is
    /// built or deserialized.
    /// </summary>
    public FrontendConfigPostStateActionsDto PostStateActions { get; set; }
    public FrontendConfigAgentCliInteractiveControlDto AgentCliInteractiveControl { get; init; } = new FrontendConfigAgentCliInteractiveControlDto();
    /// <summary>
    /// Settable after construction like PostStateActions, and null unless the JSON supplies it.
    /// </summary>
    public FrontendConfigYesterdayBattleReportDto YesterdayBattleReport { get; set; }
    public bool ShowArchivedSessions { get; init; } = true;
    public bool ShowSessionListBackgroundImage { get; init; } = true;
    public FrontendConfigStartupSplashDto StartupSplash { get; init; } = new FrontendConfigStartupSplashDto();
    public int BackgroundDisplayRatio { get; init; } = 50;
    public string BackToTopButtonPosition { get; init; } = "right";
    public bool NormalChatDefaultEditMode { get; init; } = true;
    public bool FontLigaturesEnabled { get; init; } = true;
    public string DefaultProjectIconMode { get; init; } = "game-icon";
    public bool AICommitComposeEnabled { get; init; } = true;
    public string DocumentSubjectThemeId { get; init; }
    public int SessionTimeoutMinutes { get; init; } = 20;
    public bool AutoCollapseLongMessages { get; init; } = true;
    public string ProposalStageDiagramMode { get; init; } = "full";
    public int ProposalCreationRecentRepositorySlots { get; init; } = 2;
    public bool AutoStartPlanningAfterDescriptionOptimization { get; init; } = true;
    /// <summary>
    /// Settable after construction, and null when absent, so readers must handle a missing object
    /// rather than an Enabled of false.
    /// </summary>
    public FrontendConfigUnattendedHoursDto UnattendedHours { get; set; }
    public int Version { get; init; } = 40;
    /// <summary>
    /// The initializer runs for every new instance, so an object deserialized without this member
    /// gets the current UTC time in round-trip "O" format, not an empty string.
    /// </summary>
    public string LastUpdated { get; init; } = DateTime.UtcNow.ToString("O");
    public bool SignalREventLogEnabled { get; init; } = true;
    public FrontendConfigAgentMemoryLimitDto AgentMemoryLimit { get; init; } = new FrontendConfigAgentMemoryLimitDto();
    public FrontendConfigAgentCpuLimitDto AgentCpuLimit { get; init; } = new FrontendConfigAgentCpuLimitDto();
    public string PathOpenMode { get; init; } = "explorer";

    /// <summary>
    /// Extension data for forward/backward compatibility.
    /// Unknown JSON properties are preserved during round-trip.
    /// </summary>
    [JsonExtensionData]
    public IDictionary<string, JsonElement> ExtraProperties { get; init; }
}

/// <summary>
/// Both flags are three-state. Null means the JSON gave no literal true or false, for example a
/// missing member, null, or the string "true".
/// </summary>
public sealed class FrontendConfigYesterdayBattleReportDto
{
    /// <summary>
    /// Always written, as JSON null when unset, because this member has no WhenWritingNull ignore.
    /// </summary>
    [JsonConverter(typeof(FrontendConfigOptionalBooleanConverter))]
    public bool? AutoPresent { get; init; }

    /// <summary>
    /// Left out of the output when null, so an unset default does not appear as an explicit null.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    [JsonConverter(typeof(FrontendConfigOptionalBooleanConverter))]
    public bool? DefaultAutoPresent { get; init; }

    [JsonExtensionData]
    public IDictionary<string, JsonElement> ExtraProperties { get; init; }
}

/// <summary>
/// Holds the unattended window as plain strings. Nothing here checks their format, and the default
/// pair has StartTime later than EndTime.
/// </summary>
public sealed class FrontendConfigUnattendedHoursDto
{
    public bool Enabled { get; init; }
    public string StartTime { get; init; } = "23:00";
    public string EndTime { get; init; } = "08:00";
    /// <summary>
    /// Null by default, so the configured zone and EffectiveTimeZone can differ.
    /// </summary>
    public string TimeZone { get; init; }

    /// <summary>
    /// The only settable member here, so it can be filled in after deserialization without
    /// rebuilding the object.
    /// </summary>
    public string EffectiveTimeZone { get; set; }

    /// <summary>
    /// Extension data for forward/backward compatibility.
    /// Unknown JSON properties are preserved during round-trip.
    /// </summary>
    [JsonExtensionData]
    public IDictionary<string, JsonElement> ExtraProperties { get; init; }
}

/// <summary>
/// Memory cap for agents, in megabytes. The constants give the default of 4096 and the bounds 512
/// to 65536.
/// </summary>
public sealed class FrontendConfigAgentMemoryLimitDto
{
    public const bool DefaultEnabled = true;
    public const int DefaultLimitMegabytes = 4096;
    public const int MinLimitMegabytes = 512;
    public const int MaxLimitMegabytes = 65536;

    public bool Enabled { get; init; } = DefaultEnabled;
    /// <summary>
    /// Read through the lenient converter, so a missing member keeps the initializer value and a
    /// null or unreadable value becomes DefaultLimitMegabytes. Min and Max are not applied by that
    /// converter.
    /// </summary>
    [JsonConverter(typeof(FrontendConfigLenientMegabytesConverter))]
    public int LimitMegabytes { get; init; } = DefaultLimitMegabytes;
    /// <summary>
    /// Settable and omitted from output when null, so it is absent from the JSON until something
    /// assigns it.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public FrontendConfigAgentMemoryLimitCapabilityDto Capability { get; set; }

    [JsonExtensionData]
    public IDictionary<string, JsonElement> ExtraProperties { get; init; }
}

/// <summary>
/// Reason defaults to empty rather than null, so it is written as "" when not set.
/// </summary>
public sealed class FrontendConfigAgentMemoryLimitCapabilityDto
{
    public bool Supported { get; init; }
    public string Reason { get; init; } = string.Empty;

    [JsonExtensionData]
    public IDictionary<string, JsonElement> ExtraProperties { get; init; }
}

/// <summary>
/// CPU cap for agents, in percent. The default is 100 and the bounds are 1 to 10000.
/// </summary>
public sealed class FrontendConfigAgentCpuLimitDto
{
    public const bool DefaultEnabled = false;
    public const int DefaultLimitPercent = 100;
    public const int MinLimitPercent = 1;
    public const int MaxLimitPercent = 10000;

    /// <summary>
    /// No initializer, so this starts false, the same value as DefaultEnabled.
    /// </summary>
    public bool Enabled { get; init; }
    /// <summary>
    /// A bad value such as "abc", null or an object becomes DefaultLimitPercent, while "250.9"
    /// becomes 250.
    /// </summary>
    [JsonConverter(typeof(FrontendConfigLenientPercentConverter))]
    public int LimitPercent { get; init; } = DefaultLimitPercent;
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public FrontendConfigAgentCpuLimitCapabilityDto Capability { get; set; }

    [JsonExtensionData]
    public IDictionary<string, JsonElement> ExtraProperties { get; init; }
}

public sealed class FrontendConfigAgentCpuLimitCapabilityDto
{
    public bool Supported { get; init; }
    /// <summary>
    /// Nullable and left out when null, so an unknown core count is omitted rather than written as
    /// 0.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public int? LogicalCoreCount { get; init; }
    public string Reason { get; init; } = string.Empty;

    [JsonExtensionData]
    public IDictionary<string, JsonElement> ExtraProperties { get; init; }
}

/// <summary>
/// Shared reader for integer settings. It accepts JSON numbers and numeric strings, floors
/// fractions, and falls back to the subclass's DefaultValue for anything it cannot read.
/// </summary>
internal abstract class FrontendConfigLenientIntegerConverter : JsonConverter<int>
{
    /// <summary>
    /// Makes the serializer pass JSON null to Read instead of failing on a non-nullable int, so
    /// null also yields DefaultValue.
    /// </summary>
    public override bool HandleNull => true;

    protected abstract int DefaultValue { get; }

    public override int Read(
        ref Utf8JsonReader reader,
        System.Type typeToConvert,
        JsonSerializerOptions options)
    {
        // A number token is read as a double. A string is parsed with invariant culture, so "12.5"
        // works but "12,5" does not. Any other token type gives null.
        var rawValue = reader.TokenType switch
        {
            JsonTokenType.Number => (double?)reader.GetDouble(),
            JsonTokenType.String when double.TryParse(
                reader.GetString(),
                NumberStyles.Float,
                CultureInfo.InvariantCulture,
                out var parsed) => parsed,
            _ => null
        };
        // Advances past the whole value. For a primitive this does nothing, but for an object or
        // array it moves to the matching end token, which the serializer requires before the next
        // property.
        reader.Skip();
        // Also catches strings such as "NaN" or "Infinity" that the invariant parse accepts, so
        // they fall back to DefaultValue instead of reaching the cast.
        if (!rawValue.HasValue || !double.IsFinite(rawValue.Value))
        {
            return DefaultValue;
        }

        // Floors before clamping, so 12.7 gives 12 and -3.5 gives -4, and anything beyond the int
        // range, such as 1e12, is pinned to int.MaxValue.
        var clamped = Math.Clamp(
            Math.Floor(rawValue.Value),
            int.MinValue,
            int.MaxValue);
        // The clamp keeps the value within int range before this cast.
        return (int)clamped;
    }

    public override void Write(
        Utf8JsonWriter writer,
        int value,
        JsonSerializerOptions options)
    {
        // Always writes a plain number, so a value read from a string like "2048" is written back
        // as 2048.
        writer.WriteNumberValue(value);
    }
}

/// <summary>
/// Uses the memory DTO's default of 4096 as the fallback.
/// </summary>
internal sealed class FrontendConfigLenientMegabytesConverter : FrontendConfigLenientIntegerConverter
{
    protected override int DefaultValue => FrontendConfigAgentMemoryLimitDto.DefaultLimitMegabytes;
}

/// <summary>
/// Uses the CPU DTO's default of 100 as the fallback.
/// </summary>
internal sealed class FrontendConfigLenientPercentConverter : FrontendConfigLenientIntegerConverter
{
    protected override int DefaultValue => FrontendConfigAgentCpuLimitDto.DefaultLimitPercent;
}

/// <summary>
/// Rules default to an empty list. Catalog has no default and is dropped from the output while
/// null.
/// </summary>
public sealed class FrontendConfigPostStateActionsDto
{
    public List<FrontendConfigPostStateActionRuleDto> Rules { get; init; } = [];

    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public FrontendConfigPostStateActionCatalogDto Catalog { get; init; }

    /// <summary>
    /// Extension data for forward/backward compatibility.
    /// Unknown JSON properties are preserved during round-trip.
    /// </summary>
    [JsonExtensionData]
    public IDictionary<string, JsonElement> ExtraProperties { get; init; }
}

/// <summary>
/// All strings default to empty rather than null, and a rule with no Enabled member counts as
/// enabled.
/// </summary>
public sealed class FrontendConfigPostStateActionRuleDto
{
    public string Id { get; init; } = string.Empty;
    public string SessionKind { get; init; } = string.Empty;
    public string TriggerState { get; init; } = string.Empty;
    public string Action { get; init; } = string.Empty;
    public bool Enabled { get; init; } = true;

    /// <summary>
    /// Extension data for forward/backward compatibility.
    /// Unknown JSON properties are preserved during round-trip.
    /// </summary>
    [JsonExtensionData]
    public IDictionary<string, JsonElement> ExtraProperties { get; init; }
}

/// <summary>
/// Both lists start empty, so a catalog read from JSON without them can still be iterated.
/// </summary>
public sealed class FrontendConfigPostStateActionCatalogDto
{
    public List<FrontendConfigPostStateActionCatalogKindDto> Kinds { get; init; } = [];
    public List<FrontendConfigPostStateActionCatalogActionDto> Actions { get; init; } = [];

    [JsonExtensionData]
    public IDictionary<string, JsonElement> ExtraProperties { get; init; }
}

public sealed class FrontendConfigPostStateActionCatalogKindDto
{
    public string Key { get; init; } = string.Empty;
    public string LabelKey { get; init; } = string.Empty;
    public string DescriptionKey { get; init; } = string.Empty;
    /// <summary>
    /// Defaults to empty, so a kind read without this member lists no trigger states.
    /// </summary>
    public List<FrontendConfigPostStateActionCatalogTriggerStateDto> TriggerStates { get; init; } = [];
    /// <summary>
    /// Holds plain keys, not the action objects from the catalog's Actions list.
    /// </summary>
    public List<string> ActionKeys { get; init; } = [];

    [JsonExtensionData]
    public IDictionary<string, JsonElement> ExtraProperties { get; init; }
}

public sealed class FrontendConfigPostStateActionCatalogTriggerStateDto
{
    public string Key { get; init; } = string.Empty;
    public string LabelKey { get; init; } = string.Empty;

    [JsonExtensionData]
    public IDictionary<string, JsonElement> ExtraProperties { get; init; }
}

public sealed class FrontendConfigPostStateActionCatalogActionDto
{
    public string Key { get; init; } = string.Empty;
    public string LabelKey { get; init; } = string.Empty;
    /// <summary>
    /// Defaults to false when the member is absent.
    /// </summary>
    public bool Terminal { get; init; }

    [JsonExtensionData]
    public IDictionary<string, JsonElement> ExtraProperties { get; init; }
}

/// <summary>
/// All members default to null.
/// </summary>
public sealed class FrontendConfigBrandingDto
{
    public string LogoImageUrl { get; init; }

    /// <summary>
    /// Kept so older JSON still binds. It is only read through GetEffectiveLogoImageUrl.
    /// </summary>
    [Obsolete("Use LogoImageUrl instead.")]
    public string LogoDataUrl { get; init; }

    /// <summary>
    /// Falls back only when LogoImageUrl is null, so an empty LogoImageUrl is returned as is. Being
    /// a method, it is not serialized.
    /// </summary>
    public string GetEffectiveLogoImageUrl() => LogoImageUrl ?? LogoDataUrl;
    public string ApplicationTitle { get; init; }
    public string LinkUrl { get; init; }
    public string BrowserTitle { get; init; }

    /// <summary>
    /// Extension data for forward/backward compatibility.
    /// </summary>
    [JsonExtensionData]
    public IDictionary<string, JsonElement> ExtraProperties { get; init; }
}

public sealed class FrontendConfigStartupSplashDto
{
    public bool Enabled { get; init; } = true;
    public string SelectionMode { get; init; } = "random-each-startup";
    public string FixedImageKey { get; init; }

    /// <summary>
    /// Extension data for forward/backward compatibility.
    /// </summary>
    [JsonExtensionData]
    public IDictionary<string, JsonElement> ExtraProperties { get; init; }
}

/// <summary>
/// The override maps compare keys with an ordinal comparer, so "A" and "a" are separate entries. A
/// map read from JSON is a new instance and does not carry this initializer's comparer.
/// </summary>
public sealed class FrontendConfigProviderErrorAutoRetryDto
{
    public bool Enabled { get; init; } = true;
    public string Strategy { get; init; } = "default";
    /// <summary>
    /// Non-null after construction, but its own Intervals list is null.
    /// </summary>
    public FrontendConfigProviderErrorAutoRetryPolicyDto DefaultPolicy { get; init; } = new FrontendConfigProviderErrorAutoRetryPolicyDto();
    public Dictionary<string, FrontendConfigProviderErrorAutoRetryPolicyDto> CliOverrides { get; init; } = new(StringComparer.Ordinal);
    public Dictionary<string, FrontendConfigProviderErrorAutoRetryPolicyDto> RetiredCliOverrides { get; init; } = new(StringComparer.Ordinal);

    /// <summary>
    /// Extension data for forward/backward compatibility.
    /// </summary>
    [JsonExtensionData]
    public IDictionary<string, JsonElement> ExtraProperties { get; init; }
}

/// <summary>
/// MaxRetries and TailDelaySeconds default to 0, and Intervals to null, so callers must handle a
/// missing list.
/// </summary>
public sealed class FrontendConfigProviderErrorAutoRetryPolicyDto
{
    public int MaxRetries { get; init; }
    public List<int> Intervals { get; init; }
    public int TailDelaySeconds { get; init; }

    /// <summary>
    /// Extension data for forward/backward compatibility.
    /// </summary>
    [JsonExtensionData]
    public IDictionary<string, JsonElement> ExtraProperties { get; init; }
}

/// <summary>
/// Has no extension data, so unknown members in this object are not kept.
/// </summary>
public sealed class FrontendConfigAgentCliInteractiveControlDto
{
    /// <summary>
    /// Starts with six entries, each enabled. With default serializer options, an Entries member in
    /// the JSON replaces this whole dictionary, so keys it omits are gone, not defaulted.
    /// </summary>
    public Dictionary<string, FrontendConfigAgentCliInteractiveControlEntryDto> Entries { get; init; } = new(StringComparer.Ordinal)
    {
        ["claude"] = new FrontendConfigAgentCliInteractiveControlEntryDto(),
        ["pi"] = new FrontendConfigAgentCliInteractiveControlEntryDto(),
        ["omp"] = new FrontendConfigAgentCliInteractiveControlEntryDto(),
        ["codex"] = new FrontendConfigAgentCliInteractiveControlEntryDto(),
        ["opencode"] = new FrontendConfigAgentCliInteractiveControlEntryDto(),
        ["copilot"] = new FrontendConfigAgentCliInteractiveControlEntryDto()
    };
}

/// <summary>
/// A missing Enabled keeps DefaultEnabled (true). A present Enabled goes through the strict
/// converter.
/// </summary>
public sealed class FrontendConfigAgentCliInteractiveControlEntryDto
{
    public const bool DefaultEnabled = true;

    /// <summary>
    /// Only a literal true keeps the entry on. Once the member is present, false, null, "true" and
    /// 1 all read as false.
    /// </summary>
    [JsonConverter(typeof(FrontendConfigStrictBooleanConverter))]
    public bool Enabled { get; init; } = DefaultEnabled;
}

/// <summary>
/// Maps a nullable boolean without throwing. Literal true or false becomes the value, and every
/// other token becomes null.
/// </summary>
internal sealed class FrontendConfigOptionalBooleanConverter : JsonConverter<bool?>
{
    /// <summary>
    /// Lets JSON null reach Read, where it falls through to the null result.
    /// </summary>
    public override bool HandleNull => true;

    public override bool? Read(
        ref Utf8JsonReader reader,
        System.Type typeToConvert,
        JsonSerializerOptions options)
    {
        if (reader.TokenType == JsonTokenType.True || reader.TokenType == JsonTokenType.False)
        {
            return reader.GetBoolean();
        }

        // Consumes the whole unexpected value, including any nested object or array, before
        // returning null.
        reader.Skip();
        return null;
    }

    public override void Write(
        Utf8JsonWriter writer,
        bool? value,
        JsonSerializerOptions options)
    {
        // Writes JSON null explicitly. Members that should be left out instead also need a
        // WhenWritingNull ignore, as DefaultAutoPresent has.
        if (!value.HasValue)
        {
            writer.WriteNullValue();
            return;
        }

        writer.WriteBooleanValue(value.Value);
    }
}

/// <summary>
/// Treats every token except literal true as false, including a missing-value null.
/// </summary>
internal sealed class FrontendConfigStrictBooleanConverter : JsonConverter<bool>
{
    public override bool HandleNull => true;

    public override bool Read(
        ref Utf8JsonReader reader,
        System.Type typeToConvert,
        JsonSerializerOptions options)
    {
        // Checked before Skip, because Skip moves the reader past the token being inspected.
        var value = reader.TokenType == JsonTokenType.True;
        reader.Skip();
        return value;
    }

    public override void Write(
        Utf8JsonWriter writer,
        bool value,
        JsonSerializerOptions options)
    {
        writer.WriteBooleanValue(value);
    }
}

/// <summary>
/// Starts disabled, with a Provider string rather than a null value.
/// </summary>
public sealed class FrontendConfigSpeechRecognitionDto
{
    public bool Enabled { get; init; }
    public string Provider { get; init; } = "disabled";

    /// <summary>
    /// Extension data for forward/backward compatibility.
    /// </summary>
    [JsonExtensionData]
    public IDictionary<string, JsonElement> ExtraProperties { get; init; }
}

/// <summary>
/// Only CustomUrl defaults to null.
/// </summary>
public sealed class FrontendConfigKanbanRightPanelDto
{
    public string Mode { get; init; } = "quick-operations";
    public string CustomUrl { get; init; }
    /// <summary>Key into the 看板 right-panel background presets catalog. Defaults to Ember Keep.</summary>
    public string BackgroundPreset { get; init; } = "kanban-battle-ember-keep";

    /// <summary>
    /// Extension data for forward/backward compatibility.
    /// </summary>
    [JsonExtensionData]
    public IDictionary<string, JsonElement> ExtraProperties { get; init; }
}

/// <summary>
/// Both members default to unset: HasAgreed false and AgreedAt null. AgreedAt is a plain string
/// that is not parsed here.
/// </summary>
public sealed class FrontendConfigAICommitComposeConsentDto
{
    public bool HasAgreed { get; init; }
    public string AgreedAt { get; init; }

    /// <summary>
    /// Extension data for forward/backward compatibility.
    /// </summary>
    [JsonExtensionData]
    public IDictionary<string, JsonElement> ExtraProperties { get; init; }
}

/// <summary>
/// Default audio settings are 16000 samples per second, 16 bits per sample and one channel.
/// </summary>
public sealed class FrontendConfigVoiceRecognitionDto
{
    public string Provider { get; init; } = "remote-input";
    public string ReceiveSound { get; init; } = "none";
    public bool Configured { get; init; }
    public string AppId { get; init; } = string.Empty;

    public string AccessToken { get; init; } = string.Empty;

    public string ServiceUrl { get; init; } = "wss://openspeech.bytedance.com/api/v3/sauc/bigmodel_async";
    public int SampleRate { get; init; } = 16000;
    public int BitsPerSample { get; init; } = 16;
    public int Channels { get; init; } = 1;
    public int Timeout { get; init; } = 300;
    /// <summary>
    /// Nullable so an absent value stays distinct from an explicit false. Unlike
    /// YesterdayBattleReport, it uses the serializer's standard nullable handling.
    /// </summary>
    public System.Nullable<bool> AutoConnect { get; init; }
    public string InputDeviceId { get; init; }

    /// <summary>
    /// Extension data for forward/backward compatibility.
    /// </summary>
    [JsonExtensionData]
    public IDictionary<string, JsonElement> ExtraProperties { get; init; }
}

/// <summary>
/// Master and toast switches default on, browser and speech default off.
/// </summary>
public sealed class FrontendConfigNotificationsDto
{
    public bool Enabled { get; init; } = true;
    public bool BrowserEnabled { get; init; } = false;
    public bool SpeechEnabled { get; init; } = false;
    public bool ToastEnabled { get; init; } = true;
    public FrontendConfigNotificationMatrixDto ConfigMatrix { get; init; } = new FrontendConfigNotificationMatrixDto();
    public FrontendConfigNotificationSpeechSettingsDto SpeechSettings { get; init; } = new FrontendConfigNotificationSpeechSettingsDto();
    public FrontendConfigAchievementNotificationSettingsDto Achievements { get; init; } = new FrontendConfigAchievementNotificationSettingsDto();
    public FrontendConfigNotificationSoundSettingsDto SoundSettings { get; init; } = new FrontendConfigNotificationSoundSettingsDto();
    /// <summary>
    /// No initializer, so this is null unless the JSON provides it, although its own rules get
    /// defaults once it exists.
    /// </summary>
    public FrontendConfigGlobalRulesDto GlobalRules { get; init; }
    /// <summary>
    /// Starts empty, with no comparer given.
    /// </summary>
    public Dictionary<string, FrontendConfigStatusNotificationRuleDto> StatusRules { get; init; } = new();

    /// <summary>
    /// Extension data for forward/backward compatibility.
    /// Unknown JSON properties are preserved during round-trip.
    /// </summary>
    [JsonExtensionData]
    public IDictionary<string, JsonElement> ExtraProperties { get; init; }
}

/// <summary>
/// Each rule object is created up front, so a GlobalRules instance never has a null rule after
/// construction.
/// </summary>
public sealed class FrontendConfigGlobalRulesDto
{
    public FrontendConfigAllSessionsStoppedRuleDto AllSessionsStopped { get; init; } = new FrontendConfigAllSessionsStoppedRuleDto();
    public FrontendConfigAllSessionsIdleRuleDto AllSessionsIdle { get; init; } = new FrontendConfigAllSessionsIdleRuleDto();
    public FrontendConfigWorkspaceBecomesActiveRuleDto WorkspaceBecomesActive { get; init; } = new FrontendConfigWorkspaceBecomesActiveRuleDto();
    public FrontendConfigConcurrentSessionThresholdRuleDto ConcurrentSessionThreshold { get; init; } = new FrontendConfigConcurrentSessionThresholdRuleDto();
    public FrontendConfigLongRunningSessionRuleDto LongRunningSession { get; init; } = new FrontendConfigLongRunningSessionRuleDto();
    public FrontendConfigAggregateFailureRuleDto AggregateFailure { get; init; } = new FrontendConfigAggregateFailureRuleDto();
    public FrontendConfigTokenUsageWarningRuleDto TokenUsageWarning { get; init; } = new FrontendConfigTokenUsageWarningRuleDto();
    public FrontendConfigTokenUsageExhaustedRuleDto TokenUsageExhausted { get; init; } = new FrontendConfigTokenUsageExhaustedRuleDto();
    public FrontendConfigTokenUsageResetRuleDto TokenUsageReset { get; init; } = new FrontendConfigTokenUsageResetRuleDto();

    /// <summary>
    /// Extension data for forward/backward compatibility.
    /// </summary>
    [JsonExtensionData]
    public IDictionary<string, JsonElement> ExtraProperties { get; init; }
}

/// <summary>
/// Toast is the only channel on by default. Browser, Speech and Sound default to false.
/// </summary>
public sealed class FrontendConfigGlobalNotificationChannelsDto
{
    public bool Browser { get; init; }
    public bool Speech { get; init; }
    public bool Toast { get; init; } = true;
    public bool Sound { get; init; }

    [JsonExtensionData]
    public IDictionary<string, JsonElement> ExtraProperties { get; init; }
}

/// <summary>
/// One of two global rules enabled by default, along with AggregateFailure.
/// </summary>
public sealed class FrontendConfigAllSessionsStoppedRuleDto
{
    public bool Enabled { get; init; } = true;
    public FrontendConfigGlobalNotificationChannelsDto Channels { get; init; } = new FrontendConfigGlobalNotificationChannelsDto();
    /// <summary>
    /// Defaults to 5 seconds.
    /// </summary>
    public int DelaySeconds { get; init; } = 5;
    public string SoundKey { get; init; } = "mixkit-happy-bells-notification-937";

    [JsonExtensionData]
    public IDictionary<string, JsonElement> ExtraProperties { get; init; }
}

/// <summary>
/// Off by default, with an IdleMinutes default of 10.
/// </summary>
public sealed class FrontendConfigAllSessionsIdleRuleDto
{
    public bool Enabled { get; init; }
    public FrontendConfigGlobalNotificationChannelsDto Channels { get; init; } = new FrontendConfigGlobalNotificationChannelsDto();
    public int IdleMinutes { get; init; } = 10;
    public string SoundKey { get; init; } = "mixkit-bubble-pop-up-alert-notification-2357";

    [JsonExtensionData]
    public IDictionary<string, JsonElement> ExtraProperties { get; init; }
}

/// <summary>
/// Off by default, and the only rule here with no numeric setting.
/// </summary>
public sealed class FrontendConfigWorkspaceBecomesActiveRuleDto
{
    public bool Enabled { get; init; }
    public FrontendConfigGlobalNotificationChannelsDto Channels { get; init; } = new FrontendConfigGlobalNotificationChannelsDto();
    public string SoundKey { get; init; } = "mixkit-correct-answer-tone-2870";

    [JsonExtensionData]
    public IDictionary<string, JsonElement> ExtraProperties { get; init; }
}

/// <summary>
/// Off by default, with a Threshold default of 5.
/// </summary>
public sealed class FrontendConfigConcurrentSessionThresholdRuleDto
{
    public bool Enabled { get; init; }
    public FrontendConfigGlobalNotificationChannelsDto Channels { get; init; } = new FrontendConfigGlobalNotificationChannelsDto();
    public int Threshold { get; init; } = 5;
    public string SoundKey { get; init; } = "mixkit-uplifting-flute-notification-2317";

    [JsonExtensionData]
    public IDictionary<string, JsonElement> ExtraProperties { get; init; }
}

/// <summary>
/// Off by default, with a ThresholdMinutes default of 30. Its default SoundKey is the same as
/// AggregateFailure's.
/// </summary>
public sealed class FrontendConfigLongRunningSessionRuleDto
{
    public bool Enabled { get; init; }
    public FrontendConfigGlobalNotificationChannelsDto Channels { get; init; } = new FrontendConfigGlobalNotificationChannelsDto();
    public int ThresholdMinutes { get; init; } = 30;
    public string SoundKey { get; init; } = "mixkit-software-interface-remove-2576";

    [JsonExtensionData]
    public IDictionary<string, JsonElement> ExtraProperties { get; init; }
}

/// <summary>
/// Enabled by default. FailureCount defaults to 3 and WindowSeconds to 60.
/// </summary>
public sealed class FrontendConfigAggregateFailureRuleDto
{
    public bool Enabled { get; init; } = true;
    public FrontendConfigGlobalNotificationChannelsDto Channels { get; init; } = new FrontendConfigGlobalNotificationChannelsDto();
    public int FailureCount { get; init; } = 3;
    public int WindowSeconds { get; init; } = 60;
    public string SoundKey { get; init; } = "mixkit-software-interface-remove-2576";

    [JsonExtensionData]
    public IDictionary<string, JsonElement> ExtraProperties { get; init; }
}

namespace CalsaBex.Application.Services;

/// <summary>
/// A text of a task preset manifest: a literal text, texts by locale, or a key into the preset's
/// locale bundles.
/// </summary>
public sealed record PresetTaskTextValue(
    string? Text = null,
    string? Key = null,
    IReadOnlyDictionary<string, string>? ByLocale = null)
{
    public static PresetTaskTextValue FromKey(string key) => new(Key: key);
}

/// <summary>
/// The strings of one locale, keyed as the manifest's text keys name them.
/// </summary>
public sealed record PresetTaskLocaleBundle(string Locale, IReadOnlyDictionary<string, string> Strings);

/// <summary>
/// One task preset (CalreroTask) as loaded from its plugin folder: what the creation panel shows,
/// which targets and inputs it takes, which requirements it has and how its prompt is chosen.
/// </summary>
public sealed partial record PresetTaskDefinition
{
    public required string Id { get; init; }

    /// <summary>
    /// The preset group it was loaded from; set by the catalog, not by the manifest.
    /// </summary>
    public string GroupId { get; init; } = string.Empty;

    public string SourceKind { get; init; } = string.Empty;

    public string Version { get; init; } = string.Empty;

    /// <summary>
    /// The folder the preset was loaded from.
    /// </summary>
    public string? PluginRootPath { get; init; }

    /// <summary>
    /// The hero scenario key of the preset's script.
    /// </summary>
    public string ScriptKey { get; init; } = string.Empty;

    public string? Icon { get; init; }

    public string DisplayName { get; init; } = string.Empty;

    public string Title { get; init; } = string.Empty;

    public string? Description { get; init; }

    public string DefaultTitle { get; init; } = string.Empty;

    public string SubmitLabel { get; init; } = string.Empty;

    public string SubmittingLabel { get; init; } = string.Empty;

    public string DefaultTargetType { get; init; } = string.Empty;

    public bool AllowHeroOverride { get; init; }

    public int SortOrder { get; init; }

    public IReadOnlyList<string> SupportedLocales { get; init; } = [];

    public PresetTaskAgentRequirementDefinition AgentRequirement { get; init; } = new(PresetTaskAgentRequirementModes.Any, []);

    public PresetTaskPanelDefinition Panel { get; init; } = new();

    public PresetTaskCommandCatalogDefinition? CommandCatalog { get; init; }

    public IReadOnlyList<PresetTaskTargetSelectionDefinition> TargetSelections { get; init; } = [];

    public IReadOnlyList<PresetTaskInputBindingDefinition> InputBindings { get; init; } = [];

    public IReadOnlyList<PresetTaskRequirementDefinition> Requirements { get; init; } = [];

    public PresetTaskPromptPackageDefinition PromptPackage { get; init; } = new();

    public PresetTaskExecutionDefinition Execution { get; init; } = new(string.Empty, string.Empty, string.Empty);

    public IReadOnlyList<PresetTaskCompatibilityMapping> Compatibility { get; init; } = [];

    public PresetTaskSceneDefinition? Scene { get; init; }

    public IReadOnlyList<PresetTaskLocaleBundle> LocaleBundles { get; init; } = [];

    /// <summary>
    /// The bundle of the requested locale; else the bundle of its language ("en" for "en-US"),
    /// then the prompt package's default locale, then the first bundle. With no bundle at all the
    /// result is an empty bundle of the requested locale.
    /// </summary>
    public PresetTaskLocaleBundle ResolveLocaleBundle(string locale)
    {
        var requested = locale?.Trim() ?? string.Empty;
        var language = requested.Split('-', 2)[0];
        return FindBundle(requested)
            ?? LocaleBundles.FirstOrDefault(bundle => string.Equals(bundle.Locale.Split('-', 2)[0], language, StringComparison.OrdinalIgnoreCase))
            ?? FindBundle(PromptPackage.DefaultLocale)
            ?? LocaleBundles.FirstOrDefault()
            ?? new PresetTaskLocaleBundle(requested, new Dictionary<string, string>());

        PresetTaskLocaleBundle? FindBundle(string? candidate)
            => string.IsNullOrWhiteSpace(candidate)
                ? null
                : LocaleBundles.FirstOrDefault(bundle => string.Equals(bundle.Locale, candidate, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// A keyed text comes from the resolved locale bundle, a localized text from its locale (or
    /// language), a literal as written. Whatever is missing or blank gives the fallback.
    /// </summary>
    public string ResolveText(string locale, PresetTaskTextValue? value, string fallback)
    {
        if (value is null)
        {
            return fallback;
        }

        if (!string.IsNullOrWhiteSpace(value.Key)
            && ResolveLocaleBundle(locale).Strings.TryGetValue(value.Key, out var bundled)
            && !string.IsNullOrWhiteSpace(bundled))
        {
            return bundled;
        }

        if (value.ByLocale is { Count: > 0 } byLocale)
        {
            var language = locale?.Split('-', 2)[0] ?? string.Empty;
            var localized = byLocale.FirstOrDefault(pair => string.Equals(pair.Key, locale, StringComparison.OrdinalIgnoreCase)).Value
                ?? byLocale.FirstOrDefault(pair => string.Equals(pair.Key.Split('-', 2)[0], language, StringComparison.OrdinalIgnoreCase)).Value;
            if (!string.IsNullOrWhiteSpace(localized))
            {
                return localized;
            }
        }

        return string.IsNullOrWhiteSpace(value.Text) ? fallback : value.Text;
    }

    public string? ResolveSceneTitle(string locale, PresetTaskSceneRegistrationDefinition registration)
        => NullWhenBlank(ResolveText(locale, registration.Title, string.Empty));

    public string? ResolveSceneSummary(string locale, PresetTaskSceneRegistrationDefinition registration)
        => NullWhenBlank(ResolveText(locale, registration.Summary, string.Empty));

    /// <summary>
    /// The command's documentation address for the locale; empty when the command has none.
    /// </summary>
    public string ResolveCommandDocumentationUrl(string locale, PresetTaskCommandDefinition command)
        => ResolveText(locale, command.Url, string.Empty);

    private static string? NullWhenBlank(string value) => string.IsNullOrWhiteSpace(value) ? null : value;
}

public sealed record PresetTaskAgentRequirementDefinition(string Mode, IReadOnlyList<string> Agents);

public sealed record PresetTaskPanelDefinition
{
    public PresetTaskTextValue? Title { get; init; }

    public PresetTaskTextValue? Description { get; init; }

    public PresetTaskTextValue? DefaultTitle { get; init; }

    public PresetTaskTextValue? SubmitLabel { get; init; }

    public PresetTaskTextValue? SubmittingLabel { get; init; }

    public IReadOnlyList<PresetTaskPanelSectionDefinition> Sections { get; init; } = [];
}

public sealed record PresetTaskPanelSectionDefinition(
    string Id,
    string Layout,
    IReadOnlyList<PresetTaskPanelFieldDefinition> Fields);

/// <summary>
/// One field of the creation panel; <see cref="Output"/> names the input binding it fills.
/// </summary>
public sealed record PresetTaskPanelFieldDefinition
{
    public required string Id { get; init; }

    public string Renderer { get; init; } = string.Empty;

    public string InputType { get; init; } = string.Empty;

    public string ValueType { get; init; } = string.Empty;

    public PresetTaskTextValue? Label { get; init; }

    public PresetTaskTextValue? Hint { get; init; }

    public PresetTaskTextValue? Placeholder { get; init; }

    public bool Required { get; init; }

    public string? Output { get; init; }

    public string SelectionMode { get; init; } = string.Empty;

    public PresetTaskFieldComponentProps ComponentProps { get; init; } = new();
}

public sealed record PresetTaskFieldComponentProps
{
    public string? TargetSelectionId { get; init; }

    public string? EmptyTextKey { get; init; }

    public string? EmptyTitleKey { get; init; }

    public string? EmptyDescriptionKey { get; init; }

    public string? RequiredMessageKey { get; init; }

    public bool AllowOutputSelection { get; init; }

    public bool RequireOutputSelection { get; init; }

    public IReadOnlyList<PresetTaskFieldOptionDefinition> Options { get; init; } = [];
}

public sealed record PresetTaskFieldOptionDefinition(string Value, PresetTaskTextValue? Label);

public sealed record PresetTaskCommandCatalogDefinition(
    string? ParameterId,
    string SelectionMode,
    IReadOnlyList<PresetTaskCommandGroupDefinition> Groups,
    IReadOnlyList<PresetTaskCommandDefinition> Commands);

public sealed record PresetTaskCommandGroupDefinition(string Id, PresetTaskTextValue? Title);

public sealed record PresetTaskCommandDefinition
{
    public required string Id { get; init; }

    public string GroupId { get; init; } = string.Empty;

    public string Label { get; init; } = string.Empty;

    public PresetTaskTextValue? Description { get; init; }

    public string? Skill { get; init; }

    public PresetTaskTextValue? Url { get; init; }

    public string? DocsSlug { get; init; }

    public string? PreludeTemplate { get; init; }
}

/// <summary>
/// A target the preset acts on (repositories, a vault ...), how many may be chosen and with which
/// access.
/// </summary>
public sealed record PresetTaskTargetSelectionDefinition(
    string Id,
    string Kind,
    string SelectionMode,
    IReadOnlyList<string> AllowedAccessTypes,
    string? Output,
    string? ScopeSource,
    bool Required);

/// <summary>
/// How one panel input reaches the prompt (<see cref="PromptParameter"/>) and the session metadata
/// (<see cref="MetadataKey"/>). A binding with a <see cref="Producer"/> is computed by the client.
/// </summary>
public sealed record PresetTaskInputBindingDefinition
{
    public required string Input { get; init; }

    public string? PromptParameter { get; init; }

    public string? MetadataKey { get; init; }

    public bool Required { get; init; }

    public string? Producer { get; init; }

    public string? ValueType { get; init; }

    public string? Transform { get; init; }

    public IReadOnlyList<string>? Aliases { get; init; }
}

/// <summary>
/// A requirement of the preset: a CLI, skills or an agent, by one name or several (a manifest
/// without <c>names</c> gives an empty list).
/// </summary>
public sealed partial record PresetTaskRequirementDefinition(string Type, string Name, IReadOnlyList<string> Names)
{
    public IReadOnlyList<string> Names { get; init; } = Names ?? [];
}

public sealed record PresetTaskPromptPackageDefinition
{
    public bool UsesVariants => Variants.Count > 0;

    public string DefaultLocale { get; init; } = string.Empty;

    public IReadOnlyList<string> SupportedLocales { get; init; } = [];

    public IReadOnlyList<string> Selectors { get; init; } = [];

    public IReadOnlyList<PresetTaskPromptVariantDefinition> Variants { get; init; } = [];

    public PresetTaskPromptVariantDefinition? FallbackVariant { get; init; }
}

/// <summary>
/// A prompt variant and the selector values (agent, language ...) it matches.
/// </summary>
public sealed record PresetTaskPromptVariantDefinition(
    string Id,
    IReadOnlyDictionary<string, IReadOnlyList<string>> Match);

public sealed record PresetTaskExecutionDefinition(string SchemaVersion, string Strategy, string ExtensionPoint);

/// <summary>
/// A legacy input name that now maps to a binding, with the diagnostic reported when it is used.
/// </summary>
public sealed record PresetTaskCompatibilityMapping(string Legacy, string Binding, string DiagnosticCode);

public sealed record PresetTaskSceneDefinition(
    string Provider,
    string DefaultSceneKey,
    IReadOnlyList<PresetTaskSceneRegistrationDefinition> Registrations);

public sealed record PresetTaskSceneRegistrationDefinition(
    string SceneKey,
    PresetTaskTextValue? Title,
    PresetTaskTextValue? Summary,
    int BackgroundImageSlot);

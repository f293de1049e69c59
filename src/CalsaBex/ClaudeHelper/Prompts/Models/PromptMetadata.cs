namespace CalsaBex.ClaudeHelper.Prompts.Models;

/// <summary>
/// The "{scenario}.{locale}.json" file beside a prompt template. Presentation and runtime data
/// may stand either in the unified <see cref="Appendices"/> or in the older top-level fields;
/// the GetEffective* methods read the appendices first.
/// </summary>
public class PromptMetadata
{
    public const string CoLocatedAssociation = "co-located";
    public const string TemplateRefAssociation = "template-ref";

    public string Scenario { get; set; } = string.Empty;

    public string Locale { get; set; } = string.Empty;

    public string? Version { get; set; }

    public string? Author { get; set; }

    public string? Description { get; set; }

    public string? LastModified { get; set; }

    /// <summary>
    /// Set by the loader from the file's write time.
    /// </summary>
    public DateTime? LastModifiedAt { get; set; }

    public string? EmbeddedCommand { get; set; }

    public string? Icon { get; set; }

    public PromptImageDefinition? Image { get; set; }

    public List<string> Tags { get; set; } = new();

    public PromptScenarioConfiguration? ScenarioConfiguration { get; set; }

    /// <summary>
    /// Scenario whose template this prompt shares.
    /// </summary>
    public string? TemplateRef { get; set; }

    public PromptMetadataAppendices? Appendices { get; set; }

    public List<PromptParameter> Parameters { get; set; } = new();

    public string? GetEffectiveIcon() => FirstNonBlank(Appendices?.Visual?.Icon, Icon);

    public PromptImageDefinition? GetEffectiveImage() => Appendices?.Visual?.Image ?? Image;

    public List<string> GetEffectiveTags()
        => Appendices?.Visual?.Tags is { Count: > 0 } tags ? tags : Tags;

    public string? GetEffectiveTemplateRef() => FirstNonBlank(Appendices?.Template?.TemplateRef, TemplateRef);

    public string GetEffectiveTemplateAssociation()
        => FirstNonBlank(Appendices?.Template?.Association)
           ?? (GetEffectiveTemplateRef() is null ? CoLocatedAssociation : TemplateRefAssociation);

    public PromptScenarioConfiguration? GetEffectiveScenarioConfiguration()
        => Appendices?.Runtime?.ScenarioConfiguration ?? ScenarioConfiguration;

    public List<PromptInfoSection> GetEffectiveInfoSections()
        => Appendices?.Runtime?.InfoSections ?? new List<PromptInfoSection>();

    /// <summary>
    /// Brings the top-level fields into the appendices, so that both spellings describe the
    /// same prompt: values already in the appendices win, the top-level fields are set from the
    /// effective values.
    /// </summary>
    public void NormalizeUnifiedAppendices()
    {
        Appendices ??= new PromptMetadataAppendices();

        var templateRef = GetEffectiveTemplateRef();
        Appendices.Template ??= new PromptTemplateAppendix();
        Appendices.Template.TemplateRef = templateRef;
        Appendices.Template.Association = GetEffectiveTemplateAssociation();
        TemplateRef = templateRef;

        var icon = GetEffectiveIcon();
        var image = GetEffectiveImage();
        var tags = GetEffectiveTags();
        Appendices.Visual ??= new PromptVisualAppendix();
        Appendices.Visual.Icon = icon;
        Appendices.Visual.Image = image;
        Appendices.Visual.Tags = tags;
        Icon = icon;
        Image = image;
        Tags = tags;

        var scenarioConfiguration = GetEffectiveScenarioConfiguration();
        Appendices.Runtime ??= new PromptRuntimeAppendix();
        Appendices.Runtime.ScenarioConfiguration = scenarioConfiguration;
        ScenarioConfiguration = scenarioConfiguration;
    }

    private static string? FirstNonBlank(params string?[] values)
        => values.FirstOrDefault(value => !string.IsNullOrWhiteSpace(value))?.Trim();
}

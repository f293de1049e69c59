/*
 * Defines the fixed catalog of proposal planning directions and turns a request's optional on/off
 * switches into a complete, ordered list of direction states. Normalize checks each incoming id
 * against the catalog and throws if any is blank or unknown. It then builds one state per catalog
 * entry, recording whether its value came from the default, the explicit list or the legacy
 * explore flag. The resulting NormalizedProposalPlanningDirections answers per-id enabled checks
 * and converts back to option DTOs. A separate audit list maps prompt instruction keys to the
 * direction that governs them.
 */
namespace CalsaBex.Application.Contracts.Dto;

/// <summary>
/// One audit row linking a prompt instruction in a scenario to its classification; DirectionId
/// stays null for fixed workflow rules that no direction toggles.
/// </summary>
public sealed record ProposalPromptInstructionAuditEntry(
    string Scenario,
    string InstructionKey,
    string Classification,
    string Notes,
    string? DirectionId = null);

public sealed record NormalizedProposalPlanningDirections(
    IReadOnlyList<ProposalPlanningDirectionState> Directions)
{
    /// <summary>
    /// Matches ids ignoring case; an id not in Directions gives false rather than throwing, the
    /// same as a matching direction that is disabled.
    /// </summary>
    public bool IsEnabled
        (string directionId)
    {
        return Directions.FirstOrDefault(direction =>
                   string.Equals(direction.Id, directionId, StringComparison.OrdinalIgnoreCase))
               ?.Enabled == true;
    }

    /// <summary>
    /// Keeps only id and enabled, dropping label, default and source, so the result has the same
    /// shape that Normalize accepts as input.
    /// </summary>
    public IReadOnlyList<PlanningDirectionOptionDto> ToOptions()
    {
        return Directions
            .Select(direction => new PlanningDirectionOptionDto
            {
                Id = direction.Id,
                Enabled = direction.Enabled
            })
            .ToArray();
    }
}

public static class ProposalPlanningDirections
{
    public const string ExploreId = "explore";
    public const string ChangeMapId = "change-map";
    public const string FlowchartId = "flowchart";
    public const string PrototypeId = "prototype";
    public const string ArchitectureId = "architecture";
    public const string SequenceId = "sequence";
    public const string RepositoryScopeId = "repository-scope";
    public const string EnhancedVisualizationId = "enhanced-visualization";

    /// <summary>
    /// True only when the locale starts with "zh-", ignoring case; null or a bare "zh" gives false.
    /// </summary>
    public static bool IsChineseLocale
        (string? locale)
    {
        return locale?.StartsWith("zh-", StringComparison.OrdinalIgnoreCase) == true;
    }

    /// <summary>
    /// The order of this array sets the order of every state list built below; only enhanced
    /// visualization starts disabled.
    /// </summary>
    private static readonly ProposalPlanningDirectionDefinition[] Catalog =
    [
        new(ExploreId, "Explore mode", DefaultEnabled: true),
        new(ChangeMapId, "Change map", DefaultEnabled: true),
        new(FlowchartId, "Interaction flow", DefaultEnabled: true),
        new(PrototypeId, "Prototype", DefaultEnabled: true),
        new(ArchitectureId, "Architecture", DefaultEnabled: true),
        new(SequenceId, "API sequence", DefaultEnabled: true),
        new(RepositoryScopeId, "Repository scope", DefaultEnabled: true),
        new(EnhancedVisualizationId, "Enhanced visualization", DefaultEnabled: false)
    ];

    /// <summary>
    /// Some directions govern several keys, so turning ChangeMapId off affects both the proposal
    /// table and the design inventory entries.
    /// </summary>
    private static readonly IReadOnlyList<ProposalPromptInstructionAuditEntry> PromptInstructionAudit =
    [
        new(
            "openspec-v1-new",
            "workflow-non-interactive-guardrails",
            "fixed-workflow-rule",
            "Non-interactive execution rules remain invariant workflow instructions."),
        new(
            "openspec-v1-explore",
            "visualize-freely",
            "fixed-workflow-rule",
            "Explore prompt keeps generic visualization guidance as a thinking stance, not a per-run option."),
        new(
            "openspec-v1-ff",
            "proposal-code-change-table",
            "planning-direction-candidate",
            "Proposal-stage file impact tables are user-selectable per run.",
            ChangeMapId),
        new(
            "openspec-v1-ff",
            "proposal-ui-prototype",
            "planning-direction-candidate",
            "ASCII proposal prototype guidance is user-selectable per run.",
            PrototypeId),
        new(
            "openspec-v1-ff",
            "proposal-user-interaction-diagram",
            "planning-direction-candidate",
            "Proposal-stage Mermaid interaction flows are user-selectable per run.",
            FlowchartId),
        new(
            "openspec-v1-ff",
            "design-component-architecture-diagram",
            "planning-direction-candidate",
            "Detailed design architecture diagrams are user-selectable per run.",
            ArchitectureId),
        new(
            "openspec-v1-ff",
            "design-data-flow-diagram",
            "planning-direction-candidate",
            "Detailed design data-flow diagrams are user-selectable per run.",
            FlowchartId),
        new(
            "openspec-v1-ff",
            "design-api-sequence-diagram",
            "planning-direction-candidate",
            "Detailed design API sequence coverage is user-selectable per run.",
            SequenceId),
        new(
            "openspec-v1-ff",
            "design-code-change-inventory",
            "planning-direction-candidate",
            "Detailed design code change inventories are user-selectable per run.",
            ChangeMapId),
        new(
            "openspec-v1-ff",
            "proposal-repository-scope",
            "planning-direction-candidate",
            "Proposal repository scope is user-selectable per run and uses session metadata as its authority.",
            RepositoryScopeId),
        new(
            "openspec-v1-ff",
            "proposal-enhanced-visual-mockup",
            "planning-direction-candidate",
            "UI mockups and other visuals Mermaid cannot draw are written with the built-in visualise skill"
            + " as visualizer fences, and the skill's absence is reported.",
            EnhancedVisualizationId),
        new(
            "openspec-v1-ff",
            "proposal-ui-prototype-superseded",
            "planning-direction-supersession",
            "The ASCII prototype fragment is not rendered while enhanced visualization is enabled, so both "
            + "instructions never reach one prompt.",
            PrototypeId)
    ];

    /// <summary>
    /// Returns the catalog array itself, typed as a read-only list.
    /// </summary>
    public static IReadOnlyList<ProposalPlanningDirectionDefinition> Definitions => Catalog;

    public static IReadOnlyList<ProposalPromptInstructionAuditEntry> AuditEntries => PromptInstructionAudit;

    public static NormalizedProposalPlanningDirections Normalize(
        bool? enableExploreMode,
        IReadOnlyList<PlanningDirectionOptionDto>? planningDirections)
    {
        // Separates a null list from an empty one: an empty list still counts as explicit, which
        // turns off the legacy explore flag and leaves every direction at its default.
        var explicitDirectionsProvided = planningDirections != null;
        var explicitOverrides = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
        var unknownIds = new List<string>();
        if (planningDirections != null)
        {
            foreach (var direction in planningDirections)
            {
                // A null entry and a null id both become null here and are reported as "(blank)",
                // as is a whitespace-only id.
                var normalizedId = direction?.Id?.Trim();
                if (string.IsNullOrWhiteSpace(normalizedId))
                {
                    unknownIds.Add("(blank)");
                    continue;
                }

                if (Catalog.Any(definition => string.Equals(definition.Id, normalizedId, StringComparison.OrdinalIgnoreCase)))
                {
                    // A later duplicate overwrites an earlier one because the keys ignore case, so
                    // [{explore,true},{Explore,false}] ends with explore disabled.
                    explicitOverrides[normalizedId] = direction!.Enabled;
                }
                else
                {
                    unknownIds.Add(normalizedId);
                }
            }
        }

        // Bad ids are all collected before throwing, so one exception lists each of them, with
        // duplicates removed ignoring case.
        if (unknownIds.Count > 0)
        {
            throw new ArgumentException(
                $"Unsupported planning direction id(s): {string.Join(", ", unknownIds.Distinct(StringComparer.OrdinalIgnoreCase))}",
                nameof(planningDirections));
        }

        var states = Catalog
            .Select(definition =>
            {
                var enabled = definition.DefaultEnabled;
                var source = "default";
                // Precedence is explicit entry, then the legacy flag (only for explore, and only
                // when no list was given), then the catalog default. Example: enableExploreMode
                // false with a null list gives explore disabled, source "legacy"; the same flag
                // with an empty list gives explore enabled, source "default".
                if (explicitDirectionsProvided && explicitOverrides.TryGetValue(definition.Id, out var explicitEnabled))
                {
                    enabled = explicitEnabled;
                    source = "explicit";
                }
                else if (!explicitDirectionsProvided &&
                         string.Equals(definition.Id, ExploreId, StringComparison.OrdinalIgnoreCase) &&
                         enableExploreMode.HasValue)
                {
                    enabled = enableExploreMode.Value;
                    source = "legacy";
                }

                return new ProposalPlanningDirectionState(
                    definition.Id,
                    definition.Label,
                    enabled,
                    definition.DefaultEnabled,
                    source);
            })
            .ToArray();

        return new NormalizedProposalPlanningDirections(states);
    }

    /// <summary>
    /// Builds the same states as Normalize(null, null), but without any input to check.
    /// </summary>
    public static IReadOnlyList<ProposalPlanningDirectionState> CreateDefaultStates()
    {
        return Catalog
            .Select(definition => new ProposalPlanningDirectionState(
                definition.Id,
                definition.Label,
                definition.DefaultEnabled,
                definition.DefaultEnabled,
                "default"))
            .ToArray();
    }
}

namespace CalsaBex.Orleans;

internal static class ProposalStageSelectionSource
{
    /// <summary>
    /// These string values identify a selection source, so changing one changes the recorded
    /// identifier.
    /// </summary>
    internal const string ManualHero = "manual-hero";

    internal const string ScenarioCaptain = "scenario-captain";

    internal const string ScenarioRandomMember = "scenario-random-member";

    internal const string SystemDefaultHero = "system-default-hero";

    /// <summary>
    /// The bootstrap-only source marking the single special-emergency execution
    /// proposal, whose team is resolved authoritatively from its stable
    /// definition identity rather than from a ScenarioTeams definition.
    /// </summary>
    internal const string SpecialEmergencyTeam = "special-emergency-team";
}

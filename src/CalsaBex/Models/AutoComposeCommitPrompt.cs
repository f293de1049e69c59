namespace CalsaBex.Models;

/// <summary>
/// Recognises the auto-compose commit prompt: its id names the "auto-compose-commit" scenario
/// (the text before the first dot, case-insensitive), and a dispatched session keeps that id in
/// its auto-task dispatch metadata.
/// </summary>
public static class AutoComposeCommitPrompt
{
    public const string Scenario = "auto-compose-commit";

    public static bool IsAutoComposeCommitPromptId(string? promptId) =>
        string.Equals(
            CalsaBex.Orleans.HeroDungeonCatalog.GetScenarioFromPromptId(promptId),
            Scenario,
            StringComparison.Ordinal);

    public static string? ReadPromptIdFromMetadata(string? sessionMetadata) =>
        AutoTaskDispatchMetadata.Read(sessionMetadata)?.PromptId;
}

namespace CalsaBex.Models.Hero;

/// <summary>
/// Hero equipment parameters the Codex CLI keeps (its reasoning stays an agent parameter, modelReasoningEffort).
/// </summary>
public static class CodexOptions
{
    /// <summary>Agent (CLI) parameters stored as provider overrides: binary and permissionMode as top-level keys, the rest under provider.settings.</summary>
    public static readonly IReadOnlyList<string> ManagedCliParameterKeys = ["binary", "modelReasoningEffort"];

    /// <summary>Model parameters stored as provider overrides: model as provider.model, the rest under provider.settings.</summary>
    public static readonly IReadOnlyList<string> ManagedCliModelParameterKeys = ["model"];

    /// <summary>Agent parameters that stay on the CLI equipment when model-only keys are removed from it.</summary>
    public static readonly IReadOnlyList<string> AdditionalCliParameterKeys = ["binary", "modelReasoningEffort"];
}

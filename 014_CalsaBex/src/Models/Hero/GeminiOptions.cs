namespace CalsaBex.Models.Hero;

/// <summary>
/// Hero equipment parameters the Gemini CLI keeps.
/// </summary>
public static class GeminiOptions
{
    /// <summary>Agent (CLI) parameters stored as provider overrides: binary and permissionMode as top-level keys, the rest under provider.settings.</summary>
    public static readonly IReadOnlyList<string> ManagedCliParameterKeys = ["binary", "permissionMode"];

    /// <summary>Model parameters stored as provider overrides: model as provider.model, the rest under provider.settings.</summary>
    public static readonly IReadOnlyList<string> ManagedCliModelParameterKeys = ["model"];

    /// <summary>Agent parameters that stay on the CLI equipment when model-only keys are removed from it.</summary>
    public static readonly IReadOnlyList<string> AdditionalCliParameterKeys = ["binary", "permissionMode"];
}

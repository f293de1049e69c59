namespace CalsaBex.Models.Hero;

/// <summary>
/// Hero equipment parameters the Hermes CLI keeps.
/// </summary>
public static class HermesOptions
{
    /// <summary>Agent (CLI) parameters stored as provider overrides: binary and permissionMode as top-level keys, the rest under provider.settings.</summary>
    public static readonly IReadOnlyList<string> ManagedCliParameterKeys = ["binary"];

    /// <summary>Model parameters stored as provider overrides: model as provider.model, the rest under provider.settings.</summary>
    public static readonly IReadOnlyList<string> ManagedCliModelParameterKeys = ["model"];

    /// <summary>Agent parameters that stay on the CLI equipment when model-only keys are removed from it.</summary>
    public static readonly IReadOnlyList<string> AdditionalCliParameterKeys = ["binary"];
}

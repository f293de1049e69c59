namespace CalsaBex.Models.Hero;

/// <summary>
/// Hero equipment parameters the Codebuddy CLI keeps. The provider-override mapper accepts no top-level
/// provider key for it (no provider.executablePath, provider.permissionMode or provider.model), so
/// none of its parameters is stored as a provider override: the model stays the model parameter.
/// </summary>
public static class CodebuddyCliOptions
{
    /// <summary>Agent (CLI) parameters stored as provider overrides: binary and permissionMode as top-level keys, the rest under provider.settings.</summary>
    public static readonly IReadOnlyList<string> ManagedCliParameterKeys = [];

    /// <summary>Model parameters stored as provider overrides: model as provider.model, the rest under provider.settings.</summary>
    public static readonly IReadOnlyList<string> ManagedCliModelParameterKeys = [];

    /// <summary>Agent parameters that stay on the CLI equipment when model-only keys are removed from it.</summary>
    public static readonly IReadOnlyList<string> AdditionalCliParameterKeys = ["binary", "permissionMode"];
}

namespace CalsaBex.DomainServices.Options;

/// <summary>
/// Limits for registered commands; with strict path validation a command may only touch paths
/// inside its working directory.
/// </summary>
public class CommandRegistryOptions
{
    public int DefaultTimeoutSeconds { get; set; }

    public int MaxOutputSizeBytes { get; set; }

    public bool StrictPathValidation { get; set; }
}

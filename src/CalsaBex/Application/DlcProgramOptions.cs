namespace CalsaBex.Application;

/// <summary>
/// Configured on/off switches of DLC programs, bound from the "DlcProgramOptions" configuration
/// section. Saved choices in the system configuration grain take precedence.
/// </summary>
public sealed class DlcProgramOptions
{
    public DlcProgramToggleOptions? TurboEngine { get; set; }
}

/// <summary>
/// One configured DLC program switch; a null <see cref="Enabled"/> leaves the choice open.
/// </summary>
public sealed class DlcProgramToggleOptions
{
    public bool? Enabled { get; set; }

    public string? Source { get; set; }
}

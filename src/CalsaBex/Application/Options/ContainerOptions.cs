namespace CalsaBex.Application.Options;

/// <summary>
/// Container runtime settings (section "Container"): where the data volume is mounted and whether
/// the first-run check of a container deployment is on.
/// </summary>
public class ContainerOptions
{
    public string MountPath { get; set; } = string.Empty;

    public bool FirstRunCheckEnabled { get; set; }
}

/*
 * Carries a package's identity and display text. Version defaults to 1.0.0 when it is not set.
 */
namespace CalsaBex.Dlc;

public sealed class DlcDescriptor
{
    public string DlcId { get; init; } = string.Empty;
    public string DisplayName { get; init; } = string.Empty;
    public string Version { get; init; } = "1.0.0";
    public string? Description { get; init; }
}

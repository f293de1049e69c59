namespace CalsaBex.DomainServices.Options;

/// <summary>
/// Limits for quick action commands: how long one may run and how much output is kept.
/// </summary>
public class QuickActionOptions
{
    public int DefaultTimeoutSeconds { get; set; }

    public int MaxOutputSizeBytes { get; set; }
}

/*
 * Holds the VsCodeServer settings for one listening host and port, plus a nested block for managed
 * instances. Validate runs the nested block's own annotation checks, since standard
 * DataAnnotations validation of the parent does not descend into child objects. It then adds a
 * cross-field check that the managed port range is not inverted.
 */
using System.ComponentModel.DataAnnotations;

namespace CalsaBex.Application.Contracts.Configuration;

public sealed class VsCodeServerOptions : IValidatableObject
{
    public const string SectionName = "VsCodeServer";

    public bool Enabled { get; set; } = true;

    [Required]
    public string Host { get; set; } = "127.0.0.1";

    [Range(1, 65535)]
    public int Port { get; set; } = 36529;

    [Required]
    public string AuthMode { get; set; } = "none";

    [Required]
    public string Source { get; set; } = "server-defaults";

    public string? Secret { get; set; }

    public string? SecretSource { get; set; }

    public bool SourceLocked { get; set; }

    public VsCodeServerManagedInstancesOptions ManagedInstances { get; set; } = new();

    public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
    {
        var results = new List<ValidationResult>();
        var managedInstancesContext = new ValidationContext(ManagedInstances);
        // Errors from the nested options go into the same results list, so callers get one
        // combined list.
        Validator.TryValidateObject(ManagedInstances, managedInstancesContext, results, validateAllProperties: true);

        // Equal bounds pass and give a one-port range; a start of 42000 with an end of 41999
        // fails.
        if (ManagedInstances.PortRangeStart > ManagedInstances.PortRangeEnd)
        {
            results.Add(new ValidationResult(
                $"{SectionName}:ManagedInstances:PortRangeStart must not be greater than PortRangeEnd.",
                new[] { nameof(ManagedInstances) }));
        }

        return results;
    }
}

public sealed class VsCodeServerManagedInstancesOptions
{
    public bool Enabled { get; set; }

    [Range(1, 1440)]
    public int IdleTtlMinutes { get; set; } = 30;

    [Range(1, 50)]
    public int MaxInstances { get; set; } = 5;

    [Range(5, 3600)]
    public int SweepIntervalSeconds { get; set; } = 30;

    /// <summary>
    /// Each bound is range-checked on its own here; their order is checked only in Validate.
    /// </summary>
    [Range(1, 65535)]
    public int PortRangeStart { get; set; } = 41000;

    [Range(1, 65535)]
    public int PortRangeEnd { get; set; } = 41999;

    public string? ExecutablePath { get; set; }
}

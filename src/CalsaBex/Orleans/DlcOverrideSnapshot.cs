/*
 * Two Orleans-serializable records of a DLC's disabled state, each holding the id, the flag, an
 * optional update time and an optional source string.
 */
namespace CalsaBex.Orleans;

[Alias("PCode.Orleans.DlcDisableOverrideSnapshot")]
[GenerateSerializer]
public sealed class DlcDisableOverrideSnapshot
{
    [Id(0)]
    public string DlcId { get; set; } = string.Empty;

    [Id(1)]
    public bool IsDisabled { get; set; }

    [Id(2)]
    public DateTimeOffset? UpdatedAtUtc { get; set; }

    [Id(3)]
    public string? Source { get; set; }
}

/// <summary>
/// Has the same fields and Id numbers as the class above, but its separate alias makes it a
/// distinct wire type.
/// </summary>
[Alias("PCode.Orleans.DlcProgramOptionSnapshot")]
[GenerateSerializer]
public sealed class DlcProgramOptionSnapshot
{
    [Id(0)]
    public string DlcId { get; set; } = string.Empty;

    [Id(1)]
    public bool IsDisabled { get; set; }

    [Id(2)]
    public DateTimeOffset? UpdatedAtUtc { get; set; }

    [Id(3)]
    public string? Source { get; set; }
}

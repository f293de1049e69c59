using TallaTia.Libs.Providers.Acp;

namespace TallaTia.Libs.Providers.Dsh;

/// <summary>
/// Options of one dsh run.
/// </summary>
public sealed record DshOptions : AcpCliRunOptions
{
    /// <summary>
    /// Model provider dsh routes the model through ("--provider"); dsh's own default when empty.
    /// </summary>
    public string? Provider { get; init; }
}

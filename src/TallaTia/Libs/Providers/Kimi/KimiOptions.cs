using TallaTia.Libs.Providers.Acp;

namespace TallaTia.Libs.Providers.Kimi;

/// <summary>
/// Options of one kimi run.
/// </summary>
public sealed record KimiOptions : AcpCliRunOptions;

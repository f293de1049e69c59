using TallaTia.Libs.Providers.Acp;

namespace TallaTia.Libs.Providers.Kiro;

/// <summary>
/// Options of one kiro-cli run.
/// </summary>
public sealed record KiroOptions : AcpCliRunOptions;

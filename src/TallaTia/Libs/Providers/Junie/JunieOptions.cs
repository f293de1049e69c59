using TallaTia.Libs.Providers.Acp;

namespace TallaTia.Libs.Providers.Junie;

/// <summary>
/// Options of one junie run.
/// </summary>
public sealed record JunieOptions : AcpCliRunOptions;

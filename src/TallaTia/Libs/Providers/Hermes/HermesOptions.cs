using TallaTia.Libs.Providers.Acp;

namespace TallaTia.Libs.Providers.Hermes;

/// <summary>
/// Options of one hermes run.
/// </summary>
public sealed record HermesOptions : AcpCliRunOptions;

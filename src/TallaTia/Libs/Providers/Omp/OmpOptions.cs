using TallaTia.Libs.Providers.Acp;

namespace TallaTia.Libs.Providers.Omp;

/// <summary>
/// Options of one omp run.
/// </summary>
public sealed record OmpOptions : AcpCliRunOptions;

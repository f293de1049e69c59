using TallaTia.Libs.Providers.Acp;

namespace TallaTia.Libs.Providers.Codebuddy;

/// <summary>
/// Options of one codebuddy run.
/// </summary>
public sealed record CodebuddyOptions : AcpCliRunOptions;

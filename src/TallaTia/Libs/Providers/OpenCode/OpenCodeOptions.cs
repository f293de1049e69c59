using TallaTia.Libs.Providers.Acp;

namespace TallaTia.Libs.Providers.OpenCode;

/// <summary>
/// Options of one opencode run.
/// </summary>
public sealed record OpenCodeOptions : AcpCliRunOptions;

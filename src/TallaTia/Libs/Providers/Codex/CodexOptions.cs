using TallaTia.Libs.Providers.Acp;

namespace TallaTia.Libs.Providers.Codex;

/// <summary>
/// Options of one codex run.
/// </summary>
public sealed record CodexOptions : AcpCliRunOptions;

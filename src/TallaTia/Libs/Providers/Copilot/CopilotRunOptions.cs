using TallaTia.Libs.Providers.Acp;

namespace TallaTia.Libs.Providers.Copilot;

/// <summary>
/// Options of one copilot run.
/// </summary>
public sealed record CopilotRunOptions : AcpCliRunOptions;

using TallaTia.Libs.Providers.Acp;

namespace TallaTia.Libs.Providers.DeepAgents;

/// <summary>
/// Options of one deepagents run.
/// </summary>
public sealed record DeepAgentsOptions : AcpCliRunOptions;

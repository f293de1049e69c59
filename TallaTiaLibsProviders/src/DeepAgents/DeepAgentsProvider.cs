using TallaTia.Libs.Core.Environment;
using TallaTia.Libs.Providers.Acp;

namespace TallaTia.Libs.Providers.DeepAgents;

/// <summary>
/// deepagents in ACP mode ("deepagents --acp"), spoken to over stdio.
/// </summary>
public sealed class DeepAgentsProvider : AcpCliProvider<DeepAgentsOptions>
{
    public const string DefaultExecutable = "deepagents";

    public DeepAgentsProvider(IRuntimeEnvironmentResolver? runtimeEnvironmentResolver = null, string executablePath = DefaultExecutable)
        : base("calsabex", ["--acp"], () => new DeepAgentsOptions { ExecutablePath = executablePath }, runtimeEnvironmentResolver)
    {
    }
}

using TallaTia.Libs.Core.Environment;
using TallaTia.Libs.Providers.Acp;
using TallaTia.Libs.Providers.Runtime;

namespace TallaTia.Libs.Providers.DeepAgents;

/// <summary>
/// deepagents in ACP mode ("deepagents --acp"), spoken to over stdio.
/// </summary>
public sealed class DeepAgentsProvider : AcpCliProvider<DeepAgentsOptions>
{
    public const string DefaultExecutable = "deepagents";

    public DeepAgentsProvider(
        IRuntimeEnvironmentResolver? runtimeEnvironmentResolver = null,
        string executablePath = DefaultExecutable,
        ICliProcessOwnershipTracker? processOwnershipTracker = null)
        : base("calsabex", ["--acp"], () => new DeepAgentsOptions { ExecutablePath = executablePath }, runtimeEnvironmentResolver, processOwnershipTracker)
    {
    }
}

using TallaTia.Libs.Core.Environment;
using TallaTia.Libs.Providers.Acp;
using TallaTia.Libs.Providers.Runtime;

namespace TallaTia.Libs.Providers.Copilot;

/// <summary>
/// copilot in ACP mode ("copilot --acp"), spoken to over stdio.
/// </summary>
public sealed class CopilotProvider : AcpCliProvider<CopilotRunOptions>
{
    public const string DefaultExecutable = "copilot";

    public CopilotProvider(
        IRuntimeEnvironmentResolver? runtimeEnvironmentResolver = null,
        string executablePath = DefaultExecutable,
        ICliProcessOwnershipTracker? processOwnershipTracker = null)
        : base("calsabex", ["--acp"], () => new CopilotRunOptions { ExecutablePath = executablePath }, runtimeEnvironmentResolver, processOwnershipTracker)
    {
    }
}

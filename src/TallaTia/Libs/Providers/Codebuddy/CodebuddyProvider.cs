using TallaTia.Libs.Core.Environment;
using TallaTia.Libs.Providers.Acp;
using TallaTia.Libs.Providers.Runtime;

namespace TallaTia.Libs.Providers.Codebuddy;

/// <summary>
/// codebuddy in ACP mode (the "--acp" flag comes with the platform arguments), spoken to over stdio.
/// </summary>
public sealed class CodebuddyProvider : AcpCliProvider<CodebuddyOptions>
{
    public const string DefaultExecutable = "codebuddy";

    public CodebuddyProvider(
        IRuntimeEnvironmentResolver? runtimeEnvironmentResolver = null,
        string executablePath = DefaultExecutable,
        ICliProcessOwnershipTracker? processOwnershipTracker = null)
        : base("calsabex", [], () => new CodebuddyOptions { ExecutablePath = executablePath, ExtraArguments = ["--acp"] }, runtimeEnvironmentResolver, processOwnershipTracker)
    {
    }
}

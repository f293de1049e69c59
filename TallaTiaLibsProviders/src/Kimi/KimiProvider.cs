using TallaTia.Libs.Core.Environment;
using TallaTia.Libs.Providers.Acp;

namespace TallaTia.Libs.Providers.Kimi;

/// <summary>
/// kimi in ACP mode ("kimi --acp"), spoken to over stdio.
/// </summary>
public sealed class KimiProvider : AcpCliProvider<KimiOptions>
{
    public const string DefaultExecutable = "kimi";

    public KimiProvider(IRuntimeEnvironmentResolver? runtimeEnvironmentResolver = null, string executablePath = DefaultExecutable)
        : base("calsabex", ["--acp"], () => new KimiOptions { ExecutablePath = executablePath }, runtimeEnvironmentResolver)
    {
    }
}

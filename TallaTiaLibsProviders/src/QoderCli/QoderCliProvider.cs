using TallaTia.Libs.Core.Environment;
using TallaTia.Libs.Providers.Acp;

namespace TallaTia.Libs.Providers.QoderCli;

/// <summary>
/// qodercli in ACP mode ("qodercli --acp"), spoken to over stdio.
/// </summary>
public sealed class QoderCliProvider : AcpCliProvider<QoderCliOptions>
{
    public const string DefaultExecutable = "qodercli";

    public QoderCliProvider(IRuntimeEnvironmentResolver? runtimeEnvironmentResolver = null, string executablePath = DefaultExecutable)
        : base("calsabex", ["--acp"], () => new QoderCliOptions { ExecutablePath = executablePath }, runtimeEnvironmentResolver)
    {
    }
}

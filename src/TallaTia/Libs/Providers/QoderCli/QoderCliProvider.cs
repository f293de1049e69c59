/*
 * Hooks qodercli into the shared ACP provider base, with "--acp" as its fixed argument and a
 * factory for default options that set only the executable path.
 */
using TallaTia.Libs.Core.Environment;
using TallaTia.Libs.Providers.Acp;
using TallaTia.Libs.Providers.Runtime;

namespace TallaTia.Libs.Providers.QoderCli;

/// <summary>
/// qodercli in ACP mode ("qodercli --acp"), spoken to over stdio.
/// </summary>
public sealed class QoderCliProvider : AcpCliProvider<QoderCliOptions>
{
    /// <summary>
    /// Used as the executable when the constructor gets no path.
    /// </summary>
    public const string DefaultExecutable = "qodercli";

    /// <summary>
    /// Each default options object the factory builds takes the executablePath given here; the
    /// resolver and tracker may be left null.
    /// </summary>
    public QoderCliProvider(
        IRuntimeEnvironmentResolver? runtimeEnvironmentResolver = null,
        string executablePath = DefaultExecutable,
        ICliProcessOwnershipTracker? processOwnershipTracker = null)
        : base("calsabex", ["--acp"], () => new QoderCliOptions { ExecutablePath = executablePath }, runtimeEnvironmentResolver, processOwnershipTracker)
    {
    }
}

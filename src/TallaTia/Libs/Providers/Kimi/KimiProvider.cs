/*
 * Sets up the shared ACP provider base for the kimi tool. The base gets the fixed argument list
 * "--acp" and a factory whose KimiOptions point at the executable path chosen in the constructor.
 */
using TallaTia.Libs.Core.Environment;
using TallaTia.Libs.Providers.Acp;
using TallaTia.Libs.Providers.Runtime;

namespace TallaTia.Libs.Providers.Kimi;

/// <summary>
/// kimi in ACP mode ("kimi --acp"), spoken to over stdio.
/// </summary>
public sealed class KimiProvider : AcpCliProvider<KimiOptions>
{
    public const string DefaultExecutable = "kimi";

    /// <summary>
    /// The resolver and the tracker may be null, and both are passed to the base unchanged. The
    /// factory captures executablePath, so every options instance it builds uses this path.
    /// </summary>
    public KimiProvider(
        IRuntimeEnvironmentResolver? runtimeEnvironmentResolver = null,
        string executablePath = DefaultExecutable,
        ICliProcessOwnershipTracker? processOwnershipTracker = null)
        : base("calsabex", ["--acp"], () => new KimiOptions { ExecutablePath = executablePath }, runtimeEnvironmentResolver, processOwnershipTracker)
    {
    }
}

/*
 * Sets up the shared ACP provider base for the hermes tool. The base gets the fixed argument list
 * "acp" and a factory whose HermesOptions point at the executable path chosen in the constructor.
 */
using TallaTia.Libs.Core.Environment;
using TallaTia.Libs.Providers.Acp;
using TallaTia.Libs.Providers.Runtime;

namespace TallaTia.Libs.Providers.Hermes;

/// <summary>
/// hermes in ACP mode ("hermes acp"), spoken to over stdio.
/// </summary>
public sealed class HermesProvider : AcpCliProvider<HermesOptions>
{
    public const string DefaultExecutable = "hermes";

    /// <summary>
    /// The resolver and the tracker may be null, and both are passed to the base unchanged. The
    /// factory captures executablePath, so every options instance it builds uses this path.
    /// </summary>
    public HermesProvider(
        IRuntimeEnvironmentResolver? runtimeEnvironmentResolver = null,
        string executablePath = DefaultExecutable,
        ICliProcessOwnershipTracker? processOwnershipTracker = null)
        : base("calsabex", ["acp"], () => new HermesOptions { ExecutablePath = executablePath }, runtimeEnvironmentResolver, processOwnershipTracker)
    {
    }
}

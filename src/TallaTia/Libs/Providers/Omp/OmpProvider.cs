/*
 * Sets up the shared ACP provider base for the omp tool. The base gets the fixed argument list
 * "acp" and a factory whose OmpOptions point at the executable path chosen in the constructor.
 */
using TallaTia.Libs.Core.Environment;
using TallaTia.Libs.Providers.Acp;
using TallaTia.Libs.Providers.Runtime;

namespace TallaTia.Libs.Providers.Omp;

/// <summary>
/// omp in ACP mode ("omp acp"), spoken to over stdio.
/// </summary>
public sealed class OmpProvider : AcpCliProvider<OmpOptions>
{
    public const string DefaultExecutable = "omp";

    /// <summary>
    /// The resolver and the tracker may be null, and both are passed to the base unchanged. The
    /// factory captures executablePath, so every options instance it builds uses this path.
    /// </summary>
    public OmpProvider(
        IRuntimeEnvironmentResolver? runtimeEnvironmentResolver = null,
        string executablePath = DefaultExecutable,
        ICliProcessOwnershipTracker? processOwnershipTracker = null)
        : base("calsabex", ["acp"], () => new OmpOptions { ExecutablePath = executablePath }, runtimeEnvironmentResolver, processOwnershipTracker)
    {
    }
}

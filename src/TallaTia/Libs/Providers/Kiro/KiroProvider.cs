/*
 * Sets up the shared ACP provider base for the kiro-cli tool. The base gets the fixed argument
 * list "acp" and a factory whose KiroOptions point at the executable path chosen in the
 * constructor.
 */
using TallaTia.Libs.Core.Environment;
using TallaTia.Libs.Providers.Acp;
using TallaTia.Libs.Providers.Runtime;

namespace TallaTia.Libs.Providers.Kiro;

/// <summary>
/// kiro-cli in ACP mode ("kiro-cli acp"), spoken to over stdio.
/// </summary>
public sealed class KiroProvider : AcpCliProvider<KiroOptions>
{
    public const string DefaultExecutable = "kiro-cli";

    /// <summary>
    /// The resolver and the tracker may be null, and both are passed to the base unchanged. The
    /// factory captures executablePath, so every options instance it builds uses this path.
    /// </summary>
    public KiroProvider(
        IRuntimeEnvironmentResolver? runtimeEnvironmentResolver = null,
        string executablePath = DefaultExecutable,
        ICliProcessOwnershipTracker? processOwnershipTracker = null)
        : base("calsabex", ["acp"], () => new KiroOptions { ExecutablePath = executablePath }, runtimeEnvironmentResolver, processOwnershipTracker)
    {
    }
}

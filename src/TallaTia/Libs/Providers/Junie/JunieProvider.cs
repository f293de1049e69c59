/*
 * Sets up the shared ACP provider base for the junie tool. The base gets the fixed argument list
 * "--acp" and a factory whose JunieOptions point at the executable path chosen in the constructor.
 */
using TallaTia.Libs.Core.Environment;
using TallaTia.Libs.Providers.Acp;
using TallaTia.Libs.Providers.Runtime;

namespace TallaTia.Libs.Providers.Junie;

/// <summary>
/// junie in ACP mode ("junie --acp"), spoken to over stdio.
/// </summary>
public sealed class JunieProvider : AcpCliProvider<JunieOptions>
{
    public const string DefaultExecutable = "junie";

    /// <summary>
    /// The resolver and the tracker may be null, and both are passed to the base unchanged. The
    /// factory captures executablePath, so every options instance it builds uses this path.
    /// </summary>
    public JunieProvider(
        IRuntimeEnvironmentResolver? runtimeEnvironmentResolver = null,
        string executablePath = DefaultExecutable,
        ICliProcessOwnershipTracker? processOwnershipTracker = null)
        : base("calsabex", ["--acp"], () => new JunieOptions { ExecutablePath = executablePath }, runtimeEnvironmentResolver, processOwnershipTracker)
    {
    }
}

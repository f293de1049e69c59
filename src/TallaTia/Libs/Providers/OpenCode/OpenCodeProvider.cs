/*
 * Sets up the shared ACP provider base for the opencode tool. The base gets the fixed argument
 * list "acp" and a factory whose OpenCodeOptions point at the executable path chosen in the
 * constructor.
 */
using TallaTia.Libs.Core.Environment;
using TallaTia.Libs.Providers.Acp;
using TallaTia.Libs.Providers.Runtime;

namespace TallaTia.Libs.Providers.OpenCode;

/// <summary>
/// opencode in ACP mode ("opencode acp"), spoken to over stdio.
/// </summary>
public sealed class OpenCodeProvider : AcpCliProvider<OpenCodeOptions>
{
    public const string DefaultExecutable = "opencode";

    /// <summary>
    /// The resolver and the tracker may be null, and both are passed to the base unchanged. The
    /// factory captures executablePath, so every options instance it builds uses this path, and
    /// DefaultExecutable is reused by the standalone server client.
    /// </summary>
    public OpenCodeProvider(
        IRuntimeEnvironmentResolver? runtimeEnvironmentResolver = null,
        string executablePath = DefaultExecutable,
        ICliProcessOwnershipTracker? processOwnershipTracker = null)
        : base("calsabex", ["acp"], () => new OpenCodeOptions { ExecutablePath = executablePath }, runtimeEnvironmentResolver, processOwnershipTracker)
    {
    }
}

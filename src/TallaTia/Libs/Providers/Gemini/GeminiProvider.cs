using TallaTia.Libs.Core.Environment;
using TallaTia.Libs.Providers.Acp;
using TallaTia.Libs.Providers.Runtime;

namespace TallaTia.Libs.Providers.Gemini;

/// <summary>
/// gemini in ACP mode ("gemini --experimental-acp"), spoken to over stdio.
/// </summary>
public sealed class GeminiProvider : AcpCliProvider<GeminiOptions>
{
    public const string DefaultExecutable = "gemini";

    public GeminiProvider(
        IRuntimeEnvironmentResolver? runtimeEnvironmentResolver = null,
        string executablePath = DefaultExecutable,
        ICliProcessOwnershipTracker? processOwnershipTracker = null)
        : base("calsabex", ["--experimental-acp"], () => new GeminiOptions { ExecutablePath = executablePath }, runtimeEnvironmentResolver, processOwnershipTracker)
    {
    }
}

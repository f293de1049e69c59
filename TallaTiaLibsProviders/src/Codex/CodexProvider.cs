using TallaTia.Libs.Core.Environment;
using TallaTia.Libs.Providers.Acp;

namespace TallaTia.Libs.Providers.Codex;

/// <summary>
/// codex in ACP mode ("codex acp"), spoken to over stdio.
/// </summary>
public sealed class CodexProvider : AcpCliProvider<CodexOptions>
{
    public const string DefaultExecutable = "codex";

    public CodexProvider(IRuntimeEnvironmentResolver? runtimeEnvironmentResolver = null, string executablePath = DefaultExecutable)
        : base("calsabex", ["acp"], () => new CodexOptions { ExecutablePath = executablePath }, runtimeEnvironmentResolver)
    {
    }
}

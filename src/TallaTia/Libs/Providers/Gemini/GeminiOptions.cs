using TallaTia.Libs.Providers.Acp;

namespace TallaTia.Libs.Providers.Gemini;

/// <summary>
/// Options of one gemini run.
/// </summary>
public sealed record GeminiOptions : AcpCliRunOptions;

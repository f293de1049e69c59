using TallaTia.Libs.Providers.Acp;

namespace TallaTia.Libs.Providers.QoderCli;

/// <summary>
/// Options of one qodercli run.
/// </summary>
public sealed record QoderCliOptions : AcpCliRunOptions;

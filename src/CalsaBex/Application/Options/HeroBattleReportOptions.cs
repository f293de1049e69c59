namespace CalsaBex.Application.Options;

/// <summary>
/// Bound from the "App:HeroBattleReport" configuration section. The report reads no value from it
/// yet; the section is kept so that configured files still bind.
/// </summary>
public sealed class HeroBattleReportOptions
{
}

namespace CalsaBex.DomainServices;

/// <summary>
/// The period length of one point of a hero progression trend.
/// </summary>
public enum HeroProgressionTrendGranularity
{
    Day = 0
}

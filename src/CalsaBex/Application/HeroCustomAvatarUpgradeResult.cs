/*
 * Names three outcomes of a custom avatar upgrade, numbered zero to two.
 */
namespace CalsaBex.Application;

public enum HeroCustomAvatarUpgradeResult
{
    Missing = 0,
    AlreadyCurrent = 1,
    Upgraded = 2,
}

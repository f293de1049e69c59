/*
 * Pairs a name string with an icon string as an immutable, value-compared record.
 */
namespace CalsaBex.Orleans;

internal sealed record HeroStatusBarHeroMetadata(string Name, string Icon);

/*
 * Holds two string constants naming task target kinds: repository and vault.
 */
namespace CalsaBex.Orleans;

public static class CalreroTaskTargetTypes
{
    public const string Repository = "repository";
    public const string Vault = "vault";
}
